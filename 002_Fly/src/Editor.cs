/*
 * Runs an in-game level editor that, while on, stops game time and collisions and lets the user
 * create, select, drag, scale, rotate, copy, delete and retexture objects and pan or zoom the
 * camera. The input handlers set flags and capture start points, and UpdateEditor applies them to
 * selectedObj every frame. Properties move as string dictionaries: PopulateProps fills the
 * numbered label rows from GatherProperties, and RefreshSelectedObjProperties sends the rows back
 * through SetProperties. ToggleEditor must turn the editor on first, because it creates the cursor
 * and UI that the per-frame code uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    class Editor
    {

        /// <summary>
        /// Starts hidden. The Texture button shows it and a right click hides it. The texture under
        /// the mouse is applied to the selected object's sprite.
        /// </summary>
        private TextureSheet textureSheet;
        private Microsoft.Xna.Framework.Content.ContentManager Content;
        private World world;
        private Sprite scaleHandle;
        private Sprite rotHandle;
        /// <summary>
        /// The top-left corner of the selected object (Center minus half of Size), taken when a
        /// scale drag starts. The drag vector from this point sets the new size.
        /// </summary>
        private Vector2 scaleStart;
        /// <summary>
        /// This is the number of CustomPropLabel rows made in ToggleEditor. An object's properties
        /// past this count get no row, so they are never shown or written back.
        /// </summary>
        private int maxNumEditableProps = 20;
        private UIElement editorUI;
        /// <summary>
        /// A value of 1 or less turns snapping off. UpdateEditor sets it again each frame from the
        /// GridTxt field.
        /// </summary>
        private int gridSize = 1;
        private Sprite cursor;
        private GameObj selectedObj;
        private bool editor;
        /// <summary>
        /// The object's position minus the mouse's world position at the moment of selection.
        /// Dragging keeps this gap, so the object does not jump to the cursor.
        /// </summary>
        private Vector2 mouseOffset;
        private Vector2 rotStart;
        private bool panning;
        /// <summary>
        /// Mouse world position and camera center captured at the start of a middle-button pan.
        /// UpdateCamera measures the pan from these.
        /// </summary>
        private Vector2 onPanClickPos;
        private Vector2 onPanClickCenter;
        private bool moving;
        private bool rotMode, scaleMode;
        /// <summary>
        /// ScrollWheelValue as read on the previous frame. UpdateCamera uses the change from it to
        /// choose the zoom direction.
        /// </summary>
        private int mouseWheel;

        /// <summary>
        /// The two handles are created here but stay hidden. The cursor and the editor UI are made
        /// later, on the first call to ToggleEditor.
        /// </summary>
        public Editor(Microsoft.Xna.Framework.Content.ContentManager c, World w)
        {
            Content = c;
            world = w;

            textureSheet = new TextureSheet(Content);
            textureSheet.Hide();

            rotHandle = new Sprite("whitepixel", Content);
            rotHandle.Z = 1.0f;
            rotHandle.Scale = new Vector2(15, 15);
            rotHandle.Color = Color.Green;
            rotHandle.Hide();

            scaleHandle = new Sprite("whitepixel", Content);
            scaleHandle.Z = 1.0f;
            scaleHandle.Color = Color.Blue;
            scaleHandle.Scale = new Vector2(15, 15);
            scaleHandle.Hide();
        }

        public bool Enabled
        {
            get { return editor; }
        }

        /// <summary>
        /// Subtracts the remainder on each axis. C# % keeps the sign of the dividend, so values
        /// move toward zero: (37, -13) with grid 10 gives 37-7=30 and -13-(-3)=-10, so the result
        /// is (30, -10).
        /// </summary>
        private Vector2 SnapToPos(Vector2 p, int grid)
        {
            DebugDraw.DrawText(p.ToString(), Color.White);
            Vector2 result = new Vector2(p.X - (p.X % grid), p.Y - (p.Y % grid));
            return result;
        }
        /// <summary>
        /// The editor flag flips only at the end, so the branch acts on the state from before the
        /// call. The cursor and UI are built only the first time the editor turns on.
        /// </summary>
        public void ToggleEditor()
        {
            if (editor)
            {
                scaleHandle.Hide();
                rotHandle.Hide();
                cursor.Hide();
                editorUI.Hide();
            }
            else
            {
                rotHandle.Show();
                scaleHandle.Show();
                if (cursor == null)
                {
                    cursor = new Sprite("whitepixel", Content);
                    cursor.Z = 1.0f;
                    cursor.Color = Color.Green;
                    cursor.RenderMode = Culler.RenderMode.ScreenSpace;
                    cursor.Scale = new Vector2(10, 10);
                    cursor.Origin = Vector2.Zero;
                }
                cursor.Show();

                if (editorUI == null)
                {
                    editorUI = UIManager.Load("Content/UI/editor.xml", Content);

                    UIElement propLabel = editorUI.GetElementByName("CustomPropLabel0");
                    UIElement propContainer = editorUI.GetElementByName("PropContainer");
                    // The label named CustomPropLabel0 in the loaded UI is the template row. Rows
                    // 1 to 19 are copies added to PropContainer, and each row sits 25 units below
                    // the one before it.
                    for(int i = 0; i < maxNumEditableProps; i++)
                    {
                        UIElement elem;
                        if (i == 0) elem = propLabel;
                        else
                        {
                            elem = propLabel.Copy();
                            propContainer.AddChild(elem);
                        }
                        elem.Name = "CustomPropLabel" + i;
                        elem.Position = new Vector2(0, i * 25);

                    }

                    AddObjectCreateButton("Prop", Editor_OnClicked);
                    AddObjectCreateButton("StaticProp", Editor_OnClicked);
                    AddObjectCreateButton("Effect", Editor_OnClicked);
                    AddObjectCreateButton("Chain", Editor_OnClicked);
                    AddObjectCreateButton("ChainAnchor", Editor_OnClicked);
                    AddObjectCreateButton("PropBuilding", Editor_OnClicked); 
                    AddObjectCreateButton("Airship", Editor_OnClicked);
                    AddObjectCreateButton("CannonTower", Editor_OnClicked);
                    AddObjectCreateButton("Actor", Editor_OnClicked);
                    AddObjectCreateButton("MineCamp", Editor_OnClicked);
                    AddObjectCreateButton("GoldMine", Editor_OnClicked);
                    AddObjectCreateButton("RopeMaker", Editor_OnClicked);
                    AddObjectCreateButton("Jail", Editor_OnClicked);
                    AddObjectCreateButton("ShieldTower", Editor_OnClicked);
                    AddObjectCreateButton("DemolisherCamp", Editor_OnClicked);
                    AddObjectCreateButton("Barracks", Editor_OnClicked);
                    AddObjectCreateButton("Repair Center", Editor_OnClicked);
                    AddObjectCreateButton("LaserTower", Editor_OnClicked);
                    AddObjectCreateButton("Outpost", Editor_OnClicked);
                    AddObjectCreateButton("FrostTower", Editor_OnClicked);
                    AddObjectCreateButton("Reload", Editor_OnClicked);
                    AddObjectCreateButton("Warhead", Editor_OnClicked);
                    AddObjectCreateButton("Bank", Editor_OnClicked);
                    (editorUI.GetElementByName("Texture") as Button).OnClicked += Editor_OnTextureClicked;
                }
                editorUI.Show();

                // SampleObjButton is only the template that AddObjectCreateButton copies, so it is
                // hidden again each time the editor opens.
                editorUI.GetElementByName("SampleObjButton").Hide();
            }
            editor = !editor;
        }

        /// <summary>
        /// The label text p is also the element name, and Editor_OnClicked later passes that name
        /// to GOFactory.Build. The y position uses the child count taken after the add. For
        /// example, with a 20-unit-tall button and 3 children, y is 3*(20+5)+10 = 85.
        /// </summary>
        private void AddObjectCreateButton(string p, UIClickEvent uIClickEvent)
        {
            UIElement newElem = editorUI.GetElementByName("SampleObjButton").Copy();
            newElem.Name = p;
            newElem.Text = p;
            (newElem as Button).OnClicked += uIClickEvent;
            editorUI.GetElementByName("GameObjs").AddChild(newElem);
            newElem.Position = new Vector2(0, (editorUI.GetElementByName("GameObjs").NumChildren *
                (newElem.Size.Y + 5)) + 10);
            newElem.Show();
         
        }

        private void Editor_OnTextureClicked(UIElement elem, Buttons button)
        {
            textureSheet.Show();
        }

        /// <summary>
        /// When GOFactory.Build returns null for the button's name, nothing happens. Otherwise the
        /// new object is placed at the mouse's world position, added to GOUpdater, selected, and
        /// committed to the world.
        /// </summary>
        private void Editor_OnClicked(UIElement elem, Buttons button)
        {
            GameObj obj = GOFactory.Build(elem.Name);

            if (obj != null)
            {
                Vector2 pos = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);
                pos = ViewContext.Active.camera.ScreenToWorld(pos);

                obj.Position = pos;
                GOUpdater.Add(obj);
                SetSelectedObj(obj);
                world.CommitObj(obj);
            }
        }

        // called per frame
        public void UpdateEditor(float delta)
        {
            // This line runs every frame, so collisions pause while the editor is on and resume
            // once it is off.
            GOUpdater.PauseCollisions = editor;
            if (editor)
            {
                //draw level grid
                for(int i = 0; i < 2048f / ContourUI.buildWidth; i++)
                {
                    DebugDraw.DrawLine(
                        new Vector2(i * ContourUI.buildWidth, 0),
                        new Vector2(i * ContourUI.buildWidth, 1024),
                        Color.Red);
                }
                for (int i = 0; i < 2048f / ContourUI.buildWidth; i++)
                {
                    DebugDraw.DrawLine(
                        new Vector2(0, i * ContourUI.buildWidth),
                        new Vector2(2048f, i * ContourUI.buildWidth),
                        Color.Red);
                }
                // Sets game time to stop on every frame while the editor is on.
                Game1.timeMod = 0;
                Camera camera = ViewContext.Active.camera;

                Vector2 mousePos = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);
                mousePos = camera.ScreenToWorld(mousePos);

                List<GameObj> objs = new List<GameObj>();

                // Objects within 100 units of the mouse are gathered only to draw marker circles.
                // Selection uses a separate 256-unit search in HandleMousedown.
                GOUpdater.GetGameObjsInRegion(mousePos, 100, GameObjType.Any, ref objs);

                for (int i = 0; i < objs.Count; i++)
                {
                    DebugDraw.DrawCircle(objs[i].Position, 10, new Color(255, i * 20, 255));
                }

                DebugDraw.DrawText("Mouse Pos: " + mousePos.ToString(), Color.Purple);
                DebugDraw.DrawText("CameraPos: " + camera.Center.ToString(), Color.Orange);
                DebugDraw.DrawText("CamerZoom: " + camera.Zoom.ToString(), Color.Orange);
                cursor.Position = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);

                textureSheet.Position = new Vector2(225, 250);

                // update grid scale:
                if (editorUI.GetElementByName("GridTxt").Text.Length > 0)
                {
                    // If the text does not parse, the previous gridSize is kept, and an empty
                    // field is skipped.
                    int parsedGrid;
                    if (int.TryParse(editorUI.GetElementByName("GridTxt").Text, out parsedGrid))
                        gridSize = parsedGrid;
                }

                if (selectedObj != null)
                {
                    // update moving code
                    if (moving && !scaleMode && !rotMode)
                    {
                        // A drag moves the object only when no scale or rotate drag is active. The
                        // object snaps to the grid only when gridSize is above 1.
                        selectedObj.Position = gridSize > 1 ? SnapToPos(mousePos + mouseOffset, gridSize) : mousePos + mouseOffset;
                    }

                    editorUI.GetElementByName("Properties").Show();

                    scaleHandle.Scale = selectedObj.Size * .2f;
                    rotHandle.Scale = selectedObj.Size * .2f;

                    // As long as the mouse hovers a texture, it is applied every frame.
                    // PopulateProps runs before RefreshSelectedObjProperties so the write-back
                    // sends the object's freshly read values, not older row text.
                    string tex = textureSheet.GetMouseHoverTextureName();

                    if (tex != null)
                    {
                        if (selectedObj.Renderable != null)
                        {
                            (selectedObj.Renderable as Sprite).SetTexture(tex, Content);
                        }

                        PopulateProps();

                        RefreshSelectedObjProperties();
                    }
                    DebugDraw.DrawBox(selectedObj.BBox, Color.Red);

                    if (scaleMode)
                    {


                        // The release check comes before this frame's scale is applied, so the
                        // last frame of the drag still counts.
                        if (Mouse.GetState().LeftButton != ButtonState.Pressed)
                            scaleMode = false;

                        scaleHandle.Position = mousePos;
                        Vector2 scale = (scaleHandle.Position - scaleStart);
                        if (selectedObj.Renderable != null)
                        {
                            Sprite sprit = (selectedObj.Renderable as Sprite);
                            // The scale is the drag size divided by the texture size. Dragging
                            // 128x64 from the corner on a 64x64 texture gives a scale of (2, 1).
                            sprit.Scale = scale / new Vector2(sprit.textureWidth, sprit.textureHeight);

                            BoundingBox MyBB = sprit.BoundingBox;
                            // Moves the sprite's box so its origin point sits at zero. Example:
                            // Min (100,100), Max (228,164), Origin (0.5,0.5) gives a shift of
                            // -(100,100)-(64,32) = (-164,-132), for a new box from (-64,-32) to
                            // (64,32).
                            BoundingBox translatedBB = MoreMath.Translate(MyBB, -MyBB.Min + -((MyBB.Max - MyBB.Min) * new Vector3(sprit.Origin, 0)));
                            selectedObj.BBox = translatedBB;

                            PopulateProps();
                        }

                    }
                    else
                        scaleHandle.Position = selectedObj.Center + selectedObj.Size * .5f;

                    if (rotMode)
                    {
                        if (Mouse.GetState().LeftButton != ButtonState.Pressed)
                            rotMode = false;

                        rotHandle.Position = mousePos;
                        DebugDraw.DrawLine(mousePos, rotStart, Color.Red);

                        // The angle in radians of the vector from the mouse to the top-left corner
                        // captured in rotStart. With the mouse straight to the right of that
                        // corner, the vector is (-d, 0) and atan2 gives π.
                        Vector2 rot = rotStart - rotHandle.Position;
                        float dx = (float)Math.Atan2(rot.Y, rot.X);
                        DebugDraw.DrawText(dx.ToString(), Color.White);
                        if (selectedObj.Renderable != null)
                            selectedObj.Renderable.Rotation = dx;

                    }
                    else
                        rotHandle.Position = selectedObj.Center + selectedObj.Size * .65f;

                }
                else
                {
                    editorUI.GetElementByName("Properties").Hide();

                }

                UpdateCamera(mousePos);


            }

        }

        /// <summary>
        /// During a pan, the desired center is the starting center plus ten times the mouse
        /// movement, taken in reverse. Otherwise, WASD moves the target 150 units from the current
        /// center on each frame a key is held. Zoom reacts only to the sign of the wheel change and
        /// steps by 2, whatever the size of the scroll.
        /// </summary>
        private void UpdateCamera(Vector2 mousePos)
        {

            if (panning)
            {
                ViewContext.Active.camera.SetDesiredCenter((onPanClickPos - mousePos) * 10 + onPanClickCenter);
            }
            else {
                float speed = 150;
                Vector2 targetPosition = new Vector2(ViewContext.Active.camera.Center.X, ViewContext.Active.camera.Center.Y);
                if (Keyboard.GetState().IsKeyDown(Keys.W))
                    targetPosition.Y -= speed;
                if (Keyboard.GetState().IsKeyDown(Keys.S))
                    targetPosition.Y += speed;
                if (Keyboard.GetState().IsKeyDown(Keys.A))
                    targetPosition.X -= speed;
                if (Keyboard.GetState().IsKeyDown(Keys.D))
                    targetPosition.X += speed;

                ViewContext.Active.camera.SetDesiredCenter(targetPosition);
            }
        
            // handle zoom

            int mouseWheelZoomChange = Mouse.GetState().ScrollWheelValue - mouseWheel;
            float zoom = ViewContext.Active.camera.Zoom;
            float zoomSpeed = 2;
            DebugDraw.DrawText(mouseWheelZoomChange.ToString(), Color.White);
            if (mouseWheelZoomChange > 0)
                zoom += zoomSpeed;
            if (mouseWheelZoomChange < 0)
                zoom -= zoomSpeed;

            ViewContext.Active.camera.SetDesiredZoom(zoom);

            // Stored after the zoom step so the next frame measures only new scrolling.
            mouseWheel = Mouse.GetState().ScrollWheelValue;

         }

        /// <summary>
        /// Passing null clears the selection. When an object is given, its property rows are
        /// refilled and the grab offset is taken from the current mouse position.
        /// </summary>
        private void SetSelectedObj(GameObj obj)
        {
            selectedObj = obj;

            if (selectedObj != null)
            {
                PopulateProps();
                Vector2 mousePos = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);
                mousePos = ViewContext.Active.camera.ScreenToWorld(mousePos);
                mouseOffset = selectedObj.Position - mousePos;
            }
        }


        /// <summary>
        /// Row i shows the i-th key and value. The Keys and Values collections of a Dictionary list
        /// entries in the same order. Leftover rows are blanked so the write-back skips them.
        /// </summary>
        private void PopulateProps()
        {
            if (selectedObj == null)
                return;

            Dictionary<string, string> props = new Dictionary<string, string>();
            selectedObj.GatherProperties(ref props);

            for (int i = 0; i < maxNumEditableProps; i++)
            {
                UIElement propLabel  = editorUI.GetElementByName("CustomPropLabel" + i);

                if (propLabel != null)
                {
                    if (i < props.Count)
                    {
                        propLabel.Text = props.Keys.ElementAt(i);
                        propLabel.GetElementByName("CustomPropTxt").Text = props.Values.ElementAt(i);
                    }
                    else
                    {
                        propLabel.Text = "";
                        propLabel.GetElementByName("CustomPropTxt").Text = "";
                    }
                }
            }
        }

        /// <summary>
        /// Only rows with a non-empty label are sent back. The labels come from dictionary keys in
        /// PopulateProps, so they are distinct.
        /// </summary>
        private void RefreshSelectedObjProperties()
        {
            if (selectedObj == null) return;

            Dictionary<string, string> props = new Dictionary<string, string>();

            for (int i = 0; i < maxNumEditableProps; i++)
            {
                UIElement propLabel = editorUI.GetElementByName("CustomPropLabel" + i);

                if (propLabel.Text.Length > 0)
                {
                    props.Add(propLabel.Text, propLabel.GetElementByName("CustomPropTxt").Text);
                }
            }
            selectedObj.SetProperties(props);
        }


        #region events
        public void HandleMousedown(Buttons button)
        {
            if (editor == false) return;

            Vector2 mousePos = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);
            mousePos = ViewContext.Active.camera.ScreenToWorld(mousePos);

            // moving is set on every left click, even on a handle. UpdateEditor skips the move
            // while scaleMode or rotMode is set.
            if (button == Buttons.MouseLeftButton)
            {
                moving = true;

                BoundingBox sclHnd = scaleHandle.BoundingBox;
                // The scale handle is tested before the rotate handle, so where the two overlap,
                // the scale handle wins. Both drags start from the object's top-left corner.
                if (sclHnd.Contains(new Vector3(mousePos, 0)) == ContainmentType.Contains)
                {
                        if (selectedObj != null)
                        {
                            scaleStart = selectedObj.Center - (selectedObj.Size * 0.5f);
                            scaleMode = true;
                        }
                 }
                else if (rotHandle.BoundingBox.Contains(new Vector3(mousePos, 0)) == ContainmentType.Contains)
                {
                    if (selectedObj != null)
                    {
                        rotStart = selectedObj.Center - (selectedObj.Size * 0.5f);
                        rotMode = true;
                    }
                }
                else
                {
                    GameObj hit = null;
                    float distance = float.MaxValue;
                    List<GameObj> objs = new List<GameObj>(10);
                    GOUpdater.GetGameObjsInRegion(mousePos, 256, GameObjType.Any, ref objs);

                    // Picks the object whose Position lies closest to the mouse within 256 units.
                    // With no candidate, hit stays null and the later SetSelectedObj call clears
                    // the selection.
                    for (int i = 0; i < objs.Count; i++)
                    {
                        float offset = Vector2.Distance(objs[i].Position, mousePos);
                        if (offset < distance)
                        {
                            distance = offset;
                            hit = objs[i];
                        }
                    }

                    // With Ctrl held, the nearest object is copied through GOFactory, added and
                    // committed, and the copy is selected in its place. If the copy fails, the
                    // original is selected.
                    if (Keyboard.GetState().IsKeyDown(Keys.LeftControl) || Keyboard.GetState().IsKeyDown(Keys.RightControl))
                    {
                        // copy time!
                        if (hit != null)
                        {
                            GameObj copy = GOFactory.Copy(hit);
                            if (copy != null)
                            {
                                GOUpdater.Add(copy);
                                world.CommitObj(copy);
                                hit = copy;
                            }
                        }
                    }


                    SetSelectedObj(hit);
                }

            }
            if (button == Buttons.MouseRightButton)
                textureSheet.Hide();



            if (button == Buttons.MouseMiddleButton)
            {
                // The anchor is captured only when a pan begins, so a repeated mousedown during a
                // pan keeps the first anchor.
                if (panning == false)
                {
                    onPanClickPos = mousePos;
                    onPanClickCenter = ViewContext.Active.camera.Center;
                }
                panning = true;
            }
        }

        public void HandleMouseUp(Buttons button)
        {
            if (button == Buttons.MouseLeftButton)
            {
                // Refreshes the property rows after a drag so they show the object's new values.
                if (moving && selectedObj != null) PopulateProps();
                moving = false;
            }
            if (button == Buttons.MouseMiddleButton)
            {
                panning = false;
            }
        }

        public void HandleKeyDown(Keys key)
        {
            if (editor == false) return;
            // Enter sends the edited property rows to the selected object.
            if (Keys.Enter == key)
            {
                if (selectedObj != null)
                    RefreshSelectedObjProperties();
            }
            if (Keys.Delete == key || Keys.Back == key)
            {
                if (selectedObj != null)
                {
                    // The object is removed from the world and flagged for deletion. The selection
                    // is then cleared so UpdateEditor stops working on it.
                    world.RemoveObj(selectedObj);
                    selectedObj.Delete = true;
                    selectedObj = null;
                }
            }
            // The tilde key saves the world.
            if (Keys.OemTilde == key)
            {
                world.Save();
            }
        }
        #endregion
    }
}
