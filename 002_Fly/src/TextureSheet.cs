/*
 * Lays out a screen-space grid of 32-pixel thumbnails of the textures in the content root and
 * reports which texture the mouse is over. The constructor scans the folder's compiled asset
 * files, turns each path into an asset name and keeps only those TextureMgr loads as a texture.
 * Setting Position re-lays the grid six per row from that point over a dark background. Show and
 * Hide set the visible flag that GetMouseHoverTextureName checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Fly
{
    class TextureSheet
    {
        Sprite back;

        List<Sprite> sprites = new List<Sprite>();
        List<String> spriteNames = new List<String>();

        Microsoft.Xna.Framework.Content.ContentManager content;

        public TextureSheet(Microsoft.Xna.Framework.Content.ContentManager c)
        {
            content = c;
            // A missing content root throws instead of giving an empty sheet.
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(content.RootDirectory);

            if (!di.Exists)
                throw new System.IO.DirectoryNotFoundException();

            // Looks only in the root folder itself, not its subfolders.
            System.IO.FileInfo[] files = di.GetFiles("*.xnb*");

            for (int i = 0; i < files.Length; i++)
            {
                try
                {
                    // Keeps the path after the "Content" folder and cuts at the first dot, so
                    // ".../Content/ship.xnb" gives "ship"; a name with its own dot is cut short.
                    int index = files[i].FullName.IndexOf("Content" + System.IO.Path.DirectorySeparatorChar);
                    string file = files[i].FullName;
                    file = file.Remove(0, index + ("Content" + System.IO.Path.DirectorySeparatorChar).Length);
                    
                    index = file.IndexOf('.');
                    file = file.Remove(index);

                    // Files that are not textures, or that throw while loading, are skipped by the
                    // empty catch.
                    Microsoft.Xna.Framework.Graphics.Texture2D tex = TextureMgr.GetTexture(file);
                    if (tex != null)
                    {
                        
                        Sprite s = new Sprite();
                        s.SetTexture(file,content);
                        s.RenderMode = Culler.RenderMode.ScreenSpace;
                        // This first layout is twelve per row by file index, so skipped files
                        // leave gaps until Position is set.
                        s.Position = new Vector2(10 + (i % 12) * 32, 10 + (i / 12) * 32);
                        // Scales any texture to 32 by 32 pixels, for example 64 by 128 gives a
                        // scale of 0.5 by 0.25.
                        s.Scale = new Vector2(32, 32) / new Vector2(s.textureWidth, s.textureHeight);
                        s.Show();
                        s.Z = 0.91f;
                        sprites.Add(s);
                        spriteNames.Add(file);

                    }
                }
                catch
                {

                }
            }

            back = new Sprite("whitepixel",content);
            back.Z = 0.9f;
            // A white pixel scaled to 500 by 500 and tinted translucent grey; its top-left origin
            // puts its corner at the Position value.
            back.Scale = new Vector2(500, 500);
            back.Color = new Color(50, 50, 50, 200);
            back.Origin = new Vector2(0, 0);
            back.RenderMode = Culler.RenderMode.ScreenSpace;

            
        }

        public Vector2 Position
        {
            set 
            {
                back.Position = value;
                for (int i = 0; i < sprites.Count; i++)
                {
                    if (sprites[i] != null)
                    {
                        // Six per row by list index, for example index 7 lands at column 1, row 1,
                        // which is (42, 42) plus the value.
                        sprites[i].Position = new Vector2(10 + (i%6) * 32, 10 + (i/6) * 32);
                        sprites[i].Position = sprites[i].Position + value;
                    }
                }
                    
            }
         }

        bool visible;

        public void Show()
        {
            visible = true;
            back.Show();
            
            for (int i = 0; i < sprites.Count; i++)
            {
                if(sprites[i] != null)
                    sprites[i].Show();
                
            }
        }

        public void Hide()
        {
            visible = false;
            back.Hide();
            for (int i = 0; i < sprites.Count; i++)
            {
                if(sprites[i] != null)
                    sprites[i].Hide();
            }
        }

        public String GetMouseHoverTextureName()
        {
            // Returns null while hidden or when the mouse is over no thumbnail; otherwise the
            // first sprite in list order whose box holds the mouse wins.
            if (!visible)
                return null;

            String tex = null;
            for (int i = 0; i < sprites.Count; i++)
            {
                if (sprites[i] != null)
                {
                    Microsoft.Xna.Framework.BoundingBox bbox = sprites[i].BoundingBox;

                    Microsoft.Xna.Framework.Input.MouseState state = Microsoft.Xna.Framework.Input.Mouse.GetState();
                    // Mouse coordinates are in screen pixels, matching the sprites' screen-space
                    // render mode.
                    Vector2 mousePos = new Vector2(state.X, Microsoft.Xna.Framework.Input.Mouse.GetState().Y);
                    if (bbox.Contains(new Vector3(mousePos.X, mousePos.Y, 0)) != Microsoft.Xna.Framework.ContainmentType.Disjoint)
                    {
                        tex = spriteNames[i];
                        break;
                    }

                }
            }

            return tex;
        }

    }
}
