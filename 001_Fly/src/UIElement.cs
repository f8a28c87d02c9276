/*
 * Builds and runs a tree of screen-space UI elements, each owning one sprite, one text sprite, a
 * list of transitions and an ordered list of children linked back through a parent field. Parse
 * walks a run of XML sibling nodes, sets properties from recognised tags and recurses into nested
 * element tags, creating children through UIManager.Build; SaveTo writes a matching XML form back
 * out. Each frame Update multiplies base sizes by the scale gathered from all ancestors, runs
 * transitions, and places the sprite and text at a screen position found by walking up the
 * parents, then updates the children. Show and Hide spread down the tree and notify transitions,
 * while focus navigation and name lookups search from the shared Root element by cached name hash,
 * so Root and Name must be set before those calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using System.Xml.Linq;
using System.Globalization;

namespace Fly
{
    public class UIElement
    {
        /// <summary>
        /// The constructor adds a Slide transition at index 0, and SlideSpeed, SlideOffset and
        /// Parse's transition branch all read index 0, so that entry has to stay first.
        /// </summary>
        public List<Transition> transitions = new List<Transition>(1);
        /// <summary>
        /// Parse sets this when it reads a Slide transition, and SaveTo writes the slide transition
        /// out only while it is true.
        /// </summary>
        private bool doSlide = false;
        public bool DoSlide { get { return doSlide; } set { doSlide = value; } }
        public float SlideSpeed { get { return transitions[0].speed; } set { transitions[0].speed = value; } }
        public Vector2 SlideOffset { get { return transitions[0].offset; } set { transitions[0].offset = value; } }

        /// <summary>
        /// Local scale factor; WorkingScale multiplies it with every ancestor's ScaleMod, so
        /// setting it on a container rescales the whole subtree.
        /// </summary>
        public Vector2 ScaleMod = Vector2.One;

        /// <summary>
        /// Set by AddChild and Parse and cleared by RemoveChild; screen position, working scale and
        /// GetParentPosition all follow this chain upward.
        /// </summary>
        private UIElement parent = null;

        /// <summary>
        /// Element names that NextFocus and PrevFocus cycle through, in order; Parse fills it from
        /// a comma-separated list without trimming spaces.
        /// </summary>
        public List<String> focusOrder = new List<string>();
        private bool focus = false;
        public bool Focus { get { return focus; } set { focus = value; } }

        /// <summary>
        /// Starts from the sprite's own box and folds in each child's result with MoreMath.Add, so
        /// the result covers the whole subtree depth-first.
        /// </summary>
        public virtual BoundingBox GetRect()
        {
            BoundingBox rect = mySprite.BoundingBox;
            for (int i = 0; i < children.Count; i++)
            {
                rect = MoreMath.Add(rect, children[i].GetRect());
            }
            return rect;
        }

        /// <summary>
        /// Width and height of GetRect; for example, Min (10,20) and Max (110,70) give (100,50).
        /// </summary>
        public Vector2 GetSize()
        {
            BoundingBox rect = GetRect();
            return new Vector2(rect.Max.X - rect.Min.X, rect.Max.Y - rect.Min.Y);
        }

        public int GetTransparency() { return mySprite.Color.A; }
        public Color TextColor
        {
            get { return myText.Color; }
            set { myText.Color = value; }
        }

        public float TextDropShadowDist
        {
            get { return myText.DropShadowDist; }
            set { myText.DropShadowDist = value; }
        }

        public Color TextDropShadowColor
        {
            get { return myText.DropShadowColor; }
            set { myText.DropShadowColor = value; }
        }

        /// <summary>
        /// The layout size is captured before the texture swap and assigned again after it, so the
        /// element keeps its configured size; Update then applies that size to the sprite rather
        /// than the texture's own dimensions.
        /// </summary>
        public void SetTexture(string name)
        {
            Vector2 size = this.Size;
            mySprite.SetTexture(name);
            Size = size;
        }

        public void SetTexture(string name, Texture2D tex)
        {
            Vector2 size = this.Size;
            mySprite.SetTexture(name, tex);
            Size = size;
        }

        public Texture2D Texture { get { return mySprite.Texture; } }

        public string TextureName { get { return mySprite.TextureName; } }
        
        public Color Color
        {
            get { return mySprite.Color; }
            set { mySprite.Color = value; }
        }

        /// <summary>
        /// Unscaled size; Update sets the sprite size to this times WorkingScale each frame, and
        /// GetClicked uses it to break ties.
        /// </summary>
        private Vector2 baseSize;
        public Vector2 Size
        {
            get { return baseSize; }
            set
            {
                baseSize = value;
            }
        }

        /// <summary>
        /// Clamps to 0..255 (300 becomes 255, -5 becomes 0), keeps the RGB of both the sprite and
        /// the text, replaces only alpha, and passes the clamped value down to every child.
        /// </summary>
        public virtual void SetTransparency(int trans)
        {
            if (trans < 0) trans = 0;
            if (trans > 255) trans = 255;
            mySprite.Color = new Color(mySprite.Color.R, mySprite.Color.G, mySprite.Color.B, (byte)trans);
            myText.Color = new Color(myText.Color.R, myText.Color.G, myText.Color.B, (byte)trans);

            for (int i = 0; i < children.Count; i++){
                children[i].SetTransparency(trans);
            }
        }

        /// <summary>
        /// The element's own shown state, separate from the sprite and text, which
        /// ShowSpriteAndTextRecursive and Shutdown can change without touching this flag.
        /// </summary>
        private bool visible;

        /// <summary>
        /// Acts only when not already visible, so repeated calls do not fire OnShow twice; children
        /// are shown before this element's transitions are notified.
        /// </summary>
        public virtual void Show()
        {
            if (!Visible)
            {
                visible = true;
                mySprite.Show();
                myText.Show();
                for (int i = 0; i < children.Count; i++)
                {
                    children[i].Show();
                }

                for (int i = 0; i < transitions.Count; i++)
                {
                    transitions[i].OnShow(this);
                }
            }
        }

        /// <summary>
        /// Shows the drawables of the whole subtree without setting visible or notifying
        /// transitions.
        /// </summary>
        public void ShowSpriteAndTextRecursive()
        {
            mySprite.Show();
            myText.Show();
            for (int i = 0; i < children.Count; i++)
            {
                children[i].ShowSpriteAndTextRecursive();
            }
        }

        public void Hide()
        {
            Hide(false);
        }

        /// <summary>
        /// A normal hide runs only when visible and notifies OnHide; a forced hide runs even when
        /// already hidden, forces every descendant too, and calls Stop instead so any running
        /// transition is ended rather than started.
        /// </summary>
        public virtual void Hide(bool forceRecursion)
        {
            if (Visible || forceRecursion)
            {
                mySprite.Hide();
                myText.Hide();
                for (int i = 0; i < children.Count; i++)
                {
                    children[i].Hide(forceRecursion);
                }

                if (!forceRecursion)
                {
                    for (int i = 0; i < transitions.Count; i++)
                    {
                        transitions[i].OnHide(this);
                    }
                }
                else
                {
                    for (int i = 0; i < transitions.Count; i++)
                    {
                        transitions[i].Stop(this); //kill any transitions
                    }
                }

                visible = false;
            }
        }

        public void HideSpriteAndTextRecursive()
        {
            mySprite.Hide();
            myText.Hide();
            for (int i = 0; i < children.Count; i++)
            {
                children[i].HideSpriteAndTextRecursive();
            }
        }

        /// <summary>
        /// Assigning goes through Show or Hide, so transitions fire and the drawables follow; it
        /// never just flips the flag.
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set 
            {
                if (value) Show();
                else Hide();
            }
        }

        /// <summary>
        /// Top element used for name lookups during focus navigation; Parse gives each new child
        /// this element's Root, so set Root before parsing for the whole tree to share it.
        /// </summary>
        protected UIElement root = null;
        public UIElement Root { get { return root; } set { root = value; } }

        /// <summary>
        /// Linear search of focusOrder by string comparison; returns -1 when the name is not
        /// listed.
        /// </summary>
        private int GetFocusIndexFor(string str)
        {            
            for(int i = 0; i < focusOrder.Count; i++){
                if (str.CompareTo(focusOrder[i]) == 0) return i;
            }
            return -1;
        }

        /// <summary>
        /// Clears focus on this element, not on the previously focused one, so callers unfocus curr
        /// themselves; a null elem changes nothing.
        /// </summary>
        private void SetFocus(UIElement elem)
        {            
            if (elem != null){
                this.Focus = false;
                elem.Focus = true;
            }
        }

        /// <summary>
        /// A null or unlisted curr gives index -1, which becomes 0, the first name; the index
        /// wraps, so with three names and curr at index 2 it goes to 0. curr is unfocused only when
        /// the next name resolves; if it does not, nothing changes and null is returned. Needs Root
        /// set and a non-empty focusOrder.
        /// </summary>
        public UIElement NextFocus(UIElement curr)
        {            
            int currIndex = -1;
            if (curr != null) currIndex = GetFocusIndexFor(curr.Name);
            currIndex ++;           
            if (currIndex >= focusOrder.Count) currIndex = 0;
            UIElement next = root.GetElementByName(focusOrder[currIndex]);
            if (next != null && curr != null) curr.Focus = false;
            SetFocus(next);
            return next;
        }

        /// <summary>
        /// curr must be non-null because its Name is read; index 0 and unlisted names both go
        /// negative and wrap to the last entry (Count - 1). As in NextFocus, curr keeps focus when
        /// the previous name does not resolve.
        /// </summary>
        public UIElement PrevFocus(UIElement curr)
        {
            int currIndex = GetFocusIndexFor(curr.Name);
            currIndex--;
            if (currIndex < 0) currIndex = focusOrder.Count - 1;
            UIElement prev = root.GetElementByName(focusOrder[currIndex]);
            if (prev != null) curr.Focus = false;
            SetFocus(prev);
            return prev;
        }

        protected string name;
        /// <summary>
        /// The setter caches the string hash used by every name lookup, so a value must be assigned
        /// here; assigning name directly would leave the lookup hash stale.
        /// </summary>
        public string Name {
            get { return name; }
            set {
                name = value;
                nameHash = name.GetHashCode();
            } 
        }

        /// <summary>
        /// Lookups compare only this hash, so the first element in depth-first order whose hash
        /// matches is returned.
        /// </summary>
        private int nameHash = -1;

        protected Sprite mySprite;
        protected TextSprite myText;
        /// <summary>
        /// Static and shared by every element; the constructor and the Font setter pass it to the
        /// text sprite, so assign it before building elements.
        /// </summary>
        public static Microsoft.Xna.Framework.Content.ContentManager content;
        public static SpriteFont DefaultFont;

        public string Text
        {
            get { return myText.Text; }
            set { myText.Text = value; }
        }

        public string Font
        {
            get { return myText.GetFontName(); }
            set { myText.SetFont(value, content); }
        }

        public Vector2 TextOffset
        {
            get { return myText.Position; }
            set { myText.Position = value; }
        }

        public Vector2 TextOrigin
        {
            get { return myText.Origin; }
            set { myText.Origin = value; }
        }

        public Vector2 TextSize
        {
            get { return myText.Size; }
            set { myText.Size = value; }
        }

        /// <summary>
        /// Unscaled text scale; Update multiplies it by WorkingScale every frame, overwriting any
        /// direct change to myText.Scale.
        /// </summary>
        private Vector2 textBaseScale = Vector2.One;
        public Vector2 TextScale
        {
            get { return textBaseScale; }
            set { textBaseScale = value; }
        }

        /// <summary>
        /// Owned subtree; Update, Show, Hide, hit tests and SaveTo all visit the children in this
        /// list order.
        /// </summary>
        protected List<UIElement> children = new List<UIElement>(3);
        
        private Vector2 relativePos = Vector2.Zero;

        /// <summary>
        /// Adds up raw relative offsets up the parent chain without any scaling; for example,
        /// parent (100,50) and child (10,5) give (110,55), which differs from ScreenPosition once a
        /// scale is not one.
        /// </summary>
        public Vector2 GetParentPosition()
        {
            Vector2 x = relativePos;
            if (parent != null)
            {
                x += parent.GetParentPosition();
            }
            return x;
        }
        
        /// <summary>
        /// Write-only: sets the offset from the parent and repositions this element and all its
        /// descendants at once.
        /// </summary>
        public Vector2 RelativePosition
        {
            set 
            { 
                relativePos = value;
                UpdatePos(true);
            }
        }

        /// <summary>
        /// The getter returns the stored relative offset. With WorldPosCalc on, the assigned value
        /// is treated as a world point and converted: camera top-left (200,100), zoom (2,2) and
        /// value (250,130) give (100,60), which is what the getter then returns.
        /// </summary>
        public Vector2 Position
        {
            get { return relativePos; }
            set
            {
                relativePos = value;
                if (worldPositionCalc)
                {
                    Vector2 topLeft = new Vector2(ViewContext.Active.camera.BBox.Min.X, ViewContext.Active.camera.BBox.Min.Y);
                    Vector2 scale = ViewContext.Active.camera.ZoomV;
                    relativePos = (value - topLeft) * scale;
                }
                this.UpdatePos(true);
            }
        }

        /// <summary>
        /// Pivot for scaling the relative offset in ScreenPosition; at zero the offset scales
        /// toward the parent's position.
        /// </summary>
        public Vector2 ScaleOrigin = Vector2.Zero;
        
        /// <summary>
        /// Scales the relative offset about ScaleOrigin by WorkingScale, then adds the parent's
        /// screen position recursively; for example, offset (40,20), origin zero, scale 0.5 and a
        /// parent at (100,100) give (120,110). The setter moves relativePos by the gap between the
        /// target and the current screen position.
        /// </summary>
        public Vector2 ScreenPosition
        {
            get
            {

                Vector2 pos = (relativePos - ScaleOrigin) * WorkingScale + ScaleOrigin;
                if (parent != null)
                {
                    Vector2 parentPos = parent.ScreenPosition;
                    pos += parentPos;
                }

                return pos;
            }
            set
            {
                Vector2 curr = ScreenPosition;
                Vector2 dif = value - curr;
                relativePos += dif;
                UpdatePos(true);
            }
        }

        /// <summary>
        /// Places both the sprite and the text at the element's screen point; Update calls it
        /// without recursion because Update already visits the children itself.
        /// </summary>
        private void UpdatePos(bool recursive)
        {
            Vector2 pos = ScreenPosition;
            mySprite.Position = pos;
            myText.Position = pos;
            if (recursive)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    children[i].UpdatePos(true);
                }
            }
        }

        /// <summary>
        /// Hashes the name and searches depth-first, this element first, then children in order;
        /// returns the first match or null. n must be non-null.
        /// </summary>
        public UIElement GetElementByName(string n)
        {
            int hash = n.GetHashCode();
            return GetElementByNameInternal(hash);            
        }

        public UIElement GetElementByNameInternal(int id)
        {
            UIElement ret = null;

            if (nameHash == id) ret = this;
            else
            {
                for (int i = 0; i < children.Count; i++)
                {
                    ret = children[i].GetElementByNameInternal(id);
                    if (ret != null) break; //done
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns a new default element; nothing is copied from this one.
        /// </summary>
        public UIElement Build()
        {
            return new UIElement();
        }

        /// <summary>
        /// Sprite and text start hidden in screen space, with the sprite's origin at its top-left,
        /// so nothing draws until Show; the default Slide transition means the slide accessors
        /// always have an entry even when the XML has none.
        /// </summary>
        public UIElement()
        {
            mySprite = new Sprite();
            mySprite.Origin = Vector2.Zero;
            myText = new TextSprite();
            myText.SetFont("default", content);

            mySprite.RenderMode = Culler.RenderMode.ScreenSpace;
            myText.RenderMode = Culler.RenderMode.ScreenSpace;

            mySprite.Hide();
            myText.Hide();

            Transition t = new Transition();
            t.type = Transition.Type.Slide;
            transitions.Add(t);
        }

        public virtual void OnKeyUp(Keys key)
        {

        }

        /// <summary>
        /// Applies the mode to this element's drawables and, recursively, to every descendant's.
        /// </summary>
        public void SetRenderMode(Culler.RenderMode mode)
        {
            mySprite.RenderMode = mode;
            myText.RenderMode = mode;
            for (int i = 0; i < children.Count;i++)
            {
                children[i].SetRenderMode(mode);
            }
        }

        /// <summary>
        /// Sets the flag on children first, then on this element; it only changes how later
        /// Position assignments are read and leaves current positions as they are.
        /// </summary>
        private bool worldPositionCalc = false;
        public bool WorldPosCalc
        {
            get { return worldPositionCalc; }
            set 
            {
                for (int i = 0; i < children.Count; i++)
                {
                    children[i].WorldPosCalc = value;
                }
                worldPositionCalc = value;
            }
        }

        /// <summary>
        /// Product of this element's ScaleMod and every ancestor's, multiplied per component; for
        /// example, own (1,1), parent (0.5,0.5) and grandparent (2,1) give (1,0.5).
        /// </summary>
        public Vector2 WorkingScale
        {
            get
            {
                Vector2 ret = Vector2.One;
                ret = ScaleMod;
                for(UIElement temp = parent; temp != null; temp = temp.parent ){
                    ret *= temp.ScaleMod;
                }

                return ret;
            }
        }

        public Sprite Sprite { get { return mySprite; } }

        /// <summary>
        /// Order matters: sizes and filters are set, transitions run, the text z is set, the sprite
        /// updates, and the position refreshes before the children update, so a child reads its
        /// parent's finished state for that frame. Children are updated whether or not this element
        /// is visible.
        /// </summary>
        public virtual void Update(float delta)
        {
            
            if (visible && myText.Text.Length > 0)
            {
                myText.Show();
            }

            
            // Both are recomputed from base values each frame, so a scale change anywhere up the
            // tree takes effect on the next Update.
            mySprite.Size = baseSize * WorkingScale;
            myText.Scale = textBaseScale * WorkingScale;
            Vector2 scale = mySprite.Scale;

            // A scale of (1,1) has squared length 2, so within 0.01 of that the sprite uses point
            // sampling and any other scale, such as (2,2) giving 8, uses linear; textures 2 pixels
            // wide or less always use point.
            if (Math.Abs(scale.LengthSquared() - 2) > 0.01f && mySprite.textureWidth > 2)
            {
                mySprite.FilterMode = Renderable.Filter.Linear;
            }
            else
            {
                mySprite.FilterMode = Renderable.Filter.Point;
            }

            if (Math.Abs(myText.Scale.LengthSquared() - 2) > 0.01f)
            {
                
                myText.FilterMode = Renderable.Filter.Linear;
            }
            else
            {
                myText.FilterMode = Renderable.Filter.Point;
            }            
            
            // Transitions run before the position refresh, so any change they make to the element
            // shows in the same frame.
            for(int i = 0; i < transitions.Count; i++){
                transitions[i].Update(delta, this);
            }

            // Keeps the text 0.001 above the sprite on z, so the two never share a z value.
            myText.Z = mySprite.Z + 0.001f;

            
            mySprite.Update(delta);
            UpdatePos(false);

            for (int i = 0; i < children.Count; i++)
            {
                children[i].Update(delta);
            }
        }

        /// <summary>
        /// Base version only passes Init down to every child; subclasses override it to add their
        /// own setup.
        /// </summary>
        public virtual void Init()
        {
            for (int i = 0; i < children.Count; i++)
            {

                children[i].Init();
            }
        }

        /// <summary>
        /// Hides the drawables of the whole subtree but leaves the visible flag and transitions
        /// untouched.
        /// </summary>
        public virtual void Shutdown()
        {
            myText.Hide();
            mySprite.Hide();
            for (int i = 0; i < children.Count; i++)
            {
                children[i].Shutdown();
            }
        }

        /// <summary>
        /// Reads elem and then each following sibling through NextNode, so callers pass the first
        /// child node of an element; non-element nodes such as text or comments are skipped and
        /// unknown tag names are ignored.
        /// </summary>
        public virtual void Parse(XNode elem, ContentManager c, GraphicsDevice device, string contentDir)
        {
            if (content != null) content = c;
            XNode node = elem;
            while (node != null)
            {
                if (!(node is XElement)) 
                {
                    node = node.NextNode;
                    continue;
                }
                XElement currElem = node as XElement;
                String name = currElem.Name.LocalName;

                String val = currElem.Value;

                if (currElem.Name == "pos")
                {
                    float[] pos = XMLHelper.ParseVector(val);
                    // Goes through RelativePosition, so the element is placed at once against the
                    // parent already linked by the caller.
                    RelativePosition = new Vector2(pos[0], pos[1]);
                }                
                else if (currElem.Name == "color")
                {
                    float[] parsed = XMLHelper.ParseVector(val);
                    // Four components, read as red, green, blue and alpha, each cast to byte.
                    mySprite.Color = new Color((byte)parsed[0], (byte)parsed[1], (byte)parsed[2], (byte)parsed[3]);
                }
                else if (currElem.Name == "focusOrder")
                {
                    focusOrder.Clear();
                    // Replaces any earlier list; entries are kept as written, so "a, b" stores "
                    // b" with a leading space.
                    string[] parse = val.Split(',');
                    for (int i = 0; i < parse.Length; i++)
                    {
                        focusOrder.Add(parse[i]);
                    }
                }
                else if (currElem.Name == "texture")
                {
                    // With a device the file is loaded from contentDir; without one the cleaned
                    // name goes to the content-name overload, and an empty cleaned name leaves the
                    // texture as it was. The attributes below apply in both cases.
                    if (device != null)
                    {
                        string path = GEffect.GetFullPathForFile(val, contentDir);
                        mySprite.SetTexture(path, Sprite.TextureFromFile(path, device));
                    }
                    else
                    {
                        string name2 = GEffect.CleanFilenameForGameUse(val);
                        if (name2.Length > 0)
                        {
                            mySprite.SetTexture(name2);
                        }
                    }
                    if (currElem.Attribute("size") != null)
                    {
                        float[] parsed = XMLHelper.ParseVector(currElem.Attribute("size").Value);
                        Size = new Vector2(parsed[0], parsed[1]);
                    }
                    if (currElem.Attribute("origin") != null)
                    {
                        float[] parsed = XMLHelper.ParseVector(currElem.Attribute("origin").Value);
                        mySprite.Origin = new Vector2(parsed[0], parsed[1]);
                    }
                    if (currElem.Attribute("rotation") != null)
                    {
                        float rot = Utility.ParseFloat(currElem.Attribute("rotation").Value);
                        mySprite.Rotation = rot;
                    }
                    // Only a true value sets the flip; false leaves whatever SpriteEffects were
                    // there before.
                    if (currElem.Attribute("horizontalFlip") != null && Boolean.Parse(currElem.Attribute("horizontalFlip").Value))
                    {
                        mySprite.SpriteEffects = SpriteEffects.FlipHorizontally;
                    }
                    if (currElem.Attribute("FramesXY") != null) {
                        float[] parsed = XMLHelper.ParseVector(currElem.Attribute("FramesXY").Value);
                        mySprite.NumOfFrames = (int) parsed[0];
                        mySprite.NumOfAnimations = (int) parsed[1];
                    }
                    if (currElem.Attribute("CurrFrameXY") != null)
                    {
                        float[] parsed = XMLHelper.ParseVector(currElem.Attribute("CurrFrameXY").Value);
                        mySprite.CurrFrame = (int)parsed[0];
                        mySprite.CurrAnimation = (int)parsed[1];
                    }
                }
                else if (currElem.Name == "transition")
                {
                    // The type name is matched case-insensitively and only Slide is handled,
                    // written into the transition at index 0; a Slide tag must carry a speed
                    // attribute.
                    Transition.Type t = (Transition.Type)(Enum.Parse(typeof(Transition.Type), currElem.Attribute("type").Value, true));
                    if (t == Transition.Type.Slide)
                    {
                        transitions[0].speed = Utility.ParseFloat(currElem.Attribute("speed").Value);
                        if (currElem.Attribute("offset") != null)
                        {
                            transitions[0].offset = (XMLHelper.ParseVector2(currElem.Attribute("offset").Value.ToString()))[0];
                        }
                        doSlide = true;
                    }
                }
                else if (currElem.Name == "z")
                {
                    mySprite.Z = Utility.ParseFloat(val);
                }
                else if (currElem.Name == "defaultfocus")
                {
                    //ignored
                }
                else if (currElem.Name == "text")
                {
                    // The font attribute is required on every text tag.
                    myText.SetFont(currElem.Attribute("font").Value, content);

                    if (currElem.Attribute("offset") != null)
                    {
                        float[] pos = XMLHelper.ParseVector(currElem.Attribute("offset").Value);
                        myText.Position = new Vector2(pos[0], pos[1]);
                    }

                    if (currElem.Attribute("origin") != null)
                    {
                        float[] origin = XMLHelper.ParseVector(currElem.Attribute("origin").Value);
                        myText.Origin = new Vector2(origin[0], origin[1]);
                    }

                    if (currElem.Attribute("scale") != null)
                    {
                        float[] s = XMLHelper.ParseVector(currElem.Attribute("scale").Value);
                        myText.Scale = new Vector2(s[0], s[1]);
                        // Both are set because Update rebuilds myText.Scale from textBaseScale
                        // each frame.
                        textBaseScale = new Vector2(s[0], s[1]);
                    }

                    if (currElem.Attribute("color") != null)
                    {
                        myText.Color = ColorHelper.ToColor(currElem.Attribute("color").Value.ToString());                        
                    }

                    if (currElem.Attribute("dropShadowColor") != null)
                    {
                        myText.DropShadowColor = ColorHelper.ToColor(currElem.Attribute("dropShadowColor").Value);
                    }

                    if (currElem.Attribute("dropShadowDist") != null)
                    {
                        myText.DropShadowDist = Utility.ParseFloat(currElem.Attribute("dropShadowDist").Value);
                    }

                    // Only a leading text node is read, so <text font="f">Hello</text> sets
                    // "Hello".
                    if (currElem.FirstNode != null)
                    {
                        XText xtxt = (currElem.FirstNode as XText);
                        if (xtxt != null)
                        {
                            myText.Text = xtxt.Value;
                        }
                    }
                }
                else if (currElem.Name == "element")
                {
                    // Builds the subclass named by the type attribute, or a plain element when it
                    // is absent; the name attribute is optional.
                    UIElement child = null;
                    XAttribute typeAtt = currElem.Attribute("type");
                    if (typeAtt != null)
                    {
                        child = UIManager.Build(typeAtt.Value);
                    }
                    else
                    {
                        child = UIManager.Build("UIElement");
                    }

                    XAttribute nameAtt = currElem.Attribute("name");
                    if (nameAtt != null)
                    {
                        child.Name = nameAtt.Value;
                    }

                    // Root and parent are linked before Parse so nested elements inherit the root
                    // and position themselves against this parent while they are being parsed.
                    child.Root = Root;
                    child.parent = this;
                    child.Parse(currElem.FirstNode, content, device, contentDir);
                    AddChild(child);                    
                }

                node = node.NextNode;
            }            
        }
        
        /// <summary>
        /// The base element ignores the key itself; every child is asked without stopping early,
        /// and the result is true if any of them handled it.
        /// </summary>
        public virtual bool HandleKeyDown(Microsoft.Xna.Framework.Input.Keys key)
        {
            bool clicked = false;
            for (int i = 0; i < children.Count; i++)
            {                
                if(children[i].HandleKeyDown(key)) clicked = true;
            }

            return clicked;
        }

        /// <summary>
        /// True when this element is visible and the current mouse position lies inside or on its
        /// sprite box, or when any child reports true; all children are asked, and button is only
        /// passed down.
        /// </summary>
        public virtual bool HandleMouseDown(Buttons button)
        {
            bool clicked = false;
            if (visible)
            {
                BoundingBox bb = mySprite.BoundingBox;
                MouseState ms = Mouse.GetState();
                if (bb.Contains(new Vector3(ms.X, Mouse.GetState().Y, 0)) != ContainmentType.Disjoint)
                {
                    clicked = true;
                }
            }
            for (int i = 0; i < children.Count; i++)
            {
                if (children[i].HandleMouseDown(button))
                {
                    clicked = true;
                }
            }
            return clicked;
        }

        /// <summary>
        /// Links and appends the child, then refreshes only this element's own sprite position; the
        /// child is not removed from any earlier parent's list.
        /// </summary>
        public void AddChild(UIElement e)
        {
            e.parent = this;
            children.Add(e);
            mySprite.Position = ScreenPosition;
        }

        public UIElement GetParent() { return parent; }

        /// <summary>
        /// Acts only if e was a child: it is unlinked, hidden (firing OnHide), then shut down.
        /// </summary>
        public void RemoveChild(UIElement e)
        {
            if (children.Remove(e))
            {
                e.parent = null;
                e.Hide();
                e.Shutdown();
                e = null;
            }            
        }

        public int NumChildren { get { return children.Count; } }

        /// <summary>
        /// Virtual so subclasses return their own type; the copy is made through CopyDataFrom.
        /// </summary>
        public virtual UIElement Copy()
        {
            UIElement e = new UIElement();
            e.CopyDataFrom(this);
            return e;            
        }

        /// <summary>
        /// Position is copied as the raw relative offset, so if WorldPosCalc is on here it is
        /// converted again. New sprite and text copies replace this element's own, the sprite is
        /// hidden, then visibility is matched through Show or Hide. Copies of the children are
        /// appended after any existing ones; transitions, focusOrder, ScaleMod and the parent link
        /// are not copied.
        /// </summary>
        public virtual void CopyDataFrom(UIElement e)
        {
            Position = e.Position;
            Name = e.Name;
            myText = new TextSprite(e.myText);
            Font = e.Font;
            mySprite = new Sprite(e.mySprite);
            mySprite.Hide();
            if (e.Visible)
            {
                Show();
            }
            else
            {
                Hide();
            }
            textBaseScale = e.textBaseScale;
            Size = e.Size;
            Color = e.Color;
            for (int i = 0; i < e.children.Count; i++)
            {
                AddChild(e.children[i].Copy());
            }
        }

        public UIElement GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// Collects, in depth-first order, every visible element in the subtree whose sprite box
        /// contains or touches pos; children are searched even when this element is hidden.
        /// </summary>
        public void GetClickedInternal(Vector2 pos, ref List<UIElement> potential)
        {
            if (mySprite.BoundingBox.Contains(new Vector3(pos, 0)) != ContainmentType.Disjoint && visible)
            {
                potential.Add(this);
            }
            for (int i = 0; i < children.Count; i++)
            {
                children[i].GetClickedInternal(pos, ref potential);
            }
        }

        /// <summary>
        /// Picks the hit with the highest sprite Z; when several share that Z, the smallest by
        /// squared Size wins. For example, two hits at z 0.5 with sizes (100,50) and (20,20) give
        /// the second. A higher Z clears the tie list, and null is returned when nothing is hit.
        /// </summary>
        public UIElement GetClicked(Vector2 pos)
        {
            UIElement ret = null;
            List<UIElement> potential = new List<UIElement>(25);
            GetClickedInternal(pos, ref potential);


            List<UIElement> ties = new List<UIElement>(25);
            float zVal = float.MinValue;
            for (int i = 0; i < potential.Count; i++)
            {
                if (potential[i].Sprite.Z > zVal)
                {
                    ties.Clear();
                    zVal = potential[i].Sprite.Z;
                    ret = potential[i];
                }
                else if (potential[i].Sprite.Z == zVal)
                {
                    if (!ties.Contains(ret))
                    {
                        ties.Add(ret);
                    }
                    if (!ties.Contains(potential[i]))
                    {
                        ties.Add(potential[i]);
                    }
                }
            }


            float lessSize = float.MaxValue;
            for (int i = 0; i < ties.Count; i++)
            {
                Vector2 s = ties[i].Size;
                if (s.LengthSquared() < lessSize)
                {
                    lessSize = ties[i].Size.LengthSquared();
                    ret = ties[i];
                }
            }
            return ret;
        }
        
        //saving
        internal void SaveTo(StringBuilder builder)
        {
            string type = "UIElement";
            if (this is StatusBar)
            {
                type = "StatusBar";
            }
            else if (this is Button)
            {
                type = "Button";
            }
                      
            {
                builder.AppendLine("<element type=\"" + type + "\" name=\"" + System.Security.SecurityElement.Escape(name) + "\">");
            }
            
            {                
                // Position gives the relative offset from the parent, which Parse reads back
                // through RelativePosition.
                builder.AppendLine("<pos>" + Position.X.ToString(CultureInfo.InvariantCulture) + "," + Position.Y.ToString(CultureInfo.InvariantCulture) + "</pos>");
            }
            
            {
                builder.AppendLine("<color>" + Color.R.ToString() + "," + Color.G.ToString() + "," + Color.B.ToString() + "," + Color.A.ToString() + "</color>");

                builder.AppendLine("<z>" + this.Sprite.Z.ToString(CultureInfo.InvariantCulture) + "</z>");
            }            

            // The text tag is written only for non-empty text, with font, drop shadow, color,
            // origin, base scale and the escaped text.
            if (Text.Length > 0)
            {
                String textColor = TextColor.R.ToString() + "," + TextColor.G.ToString() + "," + TextColor.B.ToString() + "," + TextColor.A.ToString();
                String dropShadowColor = TextDropShadowColor.R.ToString() + "," + TextDropShadowColor.G.ToString() + "," + TextDropShadowColor.B.ToString() + "," + TextDropShadowColor.A.ToString();
                builder.AppendLine("<text font=\"" + Font + "\" dropShadowDist=\"" + myText.DropShadowDist.ToString(CultureInfo.InvariantCulture) + "\" dropShadowColor=\"" + dropShadowColor + "\" color=\"" + textColor + "\" origin=\"" + TextOrigin.X.ToString(CultureInfo.InvariantCulture) + "," + TextOrigin.Y.ToString(CultureInfo.InvariantCulture) + "\" scale=\"" + TextScale.X.ToString(CultureInfo.InvariantCulture) + "," + TextScale.Y.ToString(CultureInfo.InvariantCulture) + "\">" + System.Security.SecurityElement.Escape(Text) + "</text>");
            }

            

            // Only the slide transition is written, and only while doSlide is on.
            for (int i = 0; i < transitions.Count; i++)
            {
                string t = transitions[i].type.ToString();
                if (transitions[i].type == Transition.Type.Slide && doSlide)
                {
                    builder.AppendLine("<transition type=\"" + t + "\" offset=\"" + transitions[i].offset.X.ToString(CultureInfo.InvariantCulture) + "," + transitions[i].offset.Y.ToString(CultureInfo.InvariantCulture) + "\" speed=\"" + transitions[i].speed.ToString(CultureInfo.InvariantCulture) + "\" />");
                }
            }

            //If there is a valid texture, output it            
            if (TextureName != null && TextureName.Length > 0)
            {
                // Frame and animation counts are written as well, so a reload restores the
                // sprite-sheet state.
                bool flipped = this.Sprite.SpriteEffects == SpriteEffects.FlipHorizontally;
                builder.AppendLine("<texture horizontalFlip=\"" + flipped + "\" origin=\"" + mySprite.Origin.X.ToString(CultureInfo.InvariantCulture) + "," + mySprite.Origin.Y.ToString(CultureInfo.InvariantCulture) + ",\" size=\"" + Size.X.ToString(CultureInfo.InvariantCulture) + "," + Size.Y.ToString(CultureInfo.InvariantCulture) + "\" FramesXY=\"" + this.Sprite.NumOfFrames + "," + this.Sprite.NumOfAnimations + "\" CurrFrameXY=\"" + this.Sprite.CurrFrame + "," + this.Sprite.CurrAnimation + "\">" + TextureName + "</texture>");
            }            

            //Output children
            for (int i = 0; i < children.Count; i++)
            {
                // Children are written inside this element's tag, before it closes, so the nesting
                // matches the parent links.
                children[i].SaveTo(builder);
            }

            builder.AppendLine("</element>");
        }
        
        /// <summary>
        /// False as soon as this element has an active transition or any descendant does; once it
        /// is false, the remaining children are not checked.
        /// </summary>
        internal bool ChildrenDoneTransitioning()
        {
            bool res = true;
            for (int i = 0; i < transitions.Count; i++)
            {
                if (transitions[i].IsActive())
                {
                    res = false;
                    break;
                }
            }
            for (int i = 0; i < children.Count; i++)
            {
                if (res)
                {
                    if(!children[i].ChildrenDoneTransitioning()) res = false;
                }
            }
            return res;
        }

        /// <summary>
        /// Needs the point strictly inside the sprite box (ContainmentType.Contains), which is
        /// narrower than the not-Disjoint test in the click checks; visibility is not checked, and
        /// any child that contains the point makes the result true.
        /// </summary>
        public bool Contains(Vector2 screenPos)
        {
            if (this.Sprite.BoundingBox.Contains(new Vector3(screenPos, 0)) == ContainmentType.Contains)
            {
                return true;
            }
            else
            {
                bool breakOut = false;
                for (int i = 0; i < children.Count; i++)
                {
                    breakOut = children[i].Contains(screenPos);
                    if (breakOut) return true;
                }
            }
            return false;
        }
    }
}
