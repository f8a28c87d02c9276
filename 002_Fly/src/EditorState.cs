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
        public String worldToLoad = "../../../content/Levels/freeairship.xml";

        public EditorState(ContentManager c) : base(c)
        {

        }

        public override GameStateType StateType()
        {
            return GameStateType.Editing;
        }

        public override void Init()
        {
            WorldManager.Init(worldToLoad);
            editor = new Editor(content, WorldManager.world);
            editor.ToggleEditor();

            base.Init();
        }

        /// <summary>
        /// Collisions are unpaused here, presumably after the editor toggle paused them.
        /// ToggleEditor is called a second time to switch the editor back off.
        /// </summary>
        public override void Shutdown()
        {
            GOUpdater.PauseCollisions = false;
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
                nextState = (GameState.GetState(GameStateType.LevelSelect) as LevelSelectState).cachedNextState;
            

            editor.HandleKeyDown(key);

            base.handleKeyDown(key);
        }

        public override void handleKeyUp(Keys key)
        {
                      
            base.handleKeyUp(key);
        }

        public override void handleMouseDown(Buttons button)
        {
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
