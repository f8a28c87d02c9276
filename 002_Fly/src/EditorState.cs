using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Fly;

namespace Fly
{
    class EditorState : GameState
    {
        Editor editor;
        /// <summary>
        /// A relative path is resolved from the working directory.
        /// </summary>
        public String worldToLoad = "Content/Levels/freeairship.xml";

        public EditorState(ContentManager c) : base(c)
        {

        }

        public override GameStateType StateType()
        {
            return GameStateType.Editing;
        }

        public override void Init()
        {
            // The level's objects look up both players, so they are made here if missing, as the
            // title does for the first level.
            for (int i = 0; i < 2; ++i)
                if (!Structure.PlayerMap.ContainsKey(i))
                    Structure.PlayerMap.Add(i, new Player(i, content, WorldManager.world));
            WorldManager.Init(worldToLoad);
            editor = new Editor(content, WorldManager.world);
            editor.ToggleEditor();

            base.Init();
        }

        /// <summary>
        /// Collisions are unpaused and game time restarted here, since the editor stops both.
        /// ToggleEditor is called a second time to switch the editor back off.
        /// </summary>
        public override void Shutdown()
        {
            GOUpdater.PauseCollisions = false;
            Game1.timeMod = 1;
            editor.ToggleEditor();
            editor = null;
           
            base.Shutdown();
        }

        public override void Update(float delta)
        {
            editor.UpdateEditor( delta);

            base.Update(delta);
        }

        public override void handleKeyDown(Keys key)
        {
            if (key == Keys.H)
                GEffect.HotUpdate(Game1.content);

            if (key == Keys.Escape)
                nextState = GameStateType.MainMenu;
            

            editor.HandleKeyDown(key);

            base.handleKeyDown(key);
        }

        public override void handleKeyUp(Keys key)
        {
                      
            base.handleKeyUp(key);
        }

        public override void handleMouseDown(Buttons button)
        {
            // A click on the editor's buttons and boxes goes to them and not to the level.
            if (!UIManager.HandleMouseDown(button))
                editor.HandleMousedown(button);
            base.handleMouseDown(button);
        }

        public override void handleMouseUp(Buttons button)
        {
            editor.HandleMouseUp(button);
            base.handleMouseUp(button);
        }
    }

}
