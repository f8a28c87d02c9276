/*
 * Runs the level-select map. Init rebuilds one marker dot per level from either the campaign or
 * the multiplayer list of Levels, then slides two scrolls apart to uncover the map, and the
 * directional buttons move a selection between nearby unlocked dots. When levelJustCompleted is
 * set from outside, Update plays a reveal before input is accepted: the completed dot's sword
 * animation, then the path dots toward the next level one at a time, then the next dot, which
 * becomes selected. Init must run before Update, because Update indexes the dot list that Init
 * builds by selectedLevel. Pressing A sets transitioningOut, after which Update runs the outgoing
 * transition and chooses the next state. Shutdown hides everything and stores the selection for
 * the current mode so the next Init restores it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace Fly
{
    class LevelSelectState : GameState
    {
        Sprite mapBack;
        /// <summary>
        /// Two scrolls: index 0 slides right toward x 1200 and index 1 slides left toward x 0. Each
        /// has a black backing sized to 1.5 screens that follows it. Backing 1 is anchored at its
        /// right edge, so while the scrolls sit near the screen centre the two backings cover the
        /// whole map.
        /// </summary>
        Sprite[] scroll = new Sprite[2];
        Sprite[] scrollback = new Sprite[2];
        Sprite back;
        Sprite highlight;
        UIElement levelInfo;
        MapPreview mapPreview;
        TextSprite title;

        Sprite note;
        TextSprite noteText;

        UIElement levelSelectUI;

        Sprite airshipSelector;
        Sprite levelSelector;

        /// <summary>
        /// Sixteen track names, Sound/menu_lvl_1 to Sound/menu_lvl_16. Init picks one by
        /// lastCompleted, clamped to 0..15.
        /// </summary>
        List<string> levelMusic = new List<string>();

        /// <summary>
        /// Index, in the current list, of the last level that RefreshLevelInfo found complete. It
        /// is set during a refresh and read by Init to pick the music.
        /// </summary>
        int lastCompleted = 0;


        /// <summary>
        /// An empty string means there is no reveal to play. Shutdown clears it, so the reveal
        /// sequence plays only on the first entry after it is set.
        /// </summary>
        public string levelJustCompleted = "";
        /// <summary>
        /// Counts down in Update. The sword animation of the just-completed dot advances only once
        /// this goes below zero. Init sets it to 1.5 seconds.
        /// </summary>
        float justCompleteDelay = 1.0f;

        /// <summary>
        /// Selections remembered for each mode. Shutdown writes them and RefreshLevelInfo reads
        /// them back into selectedLevel.
        /// </summary>
        int multiplayerIndex = 0;
        int campaignIndex = 0;

        int selectedLevel = 0;

        /// <summary>
        /// revealDone becomes true once the reveal sequence ends, or at once when there is nothing
        /// to reveal. revealTimer spaces the path-dot reveals 0.25 s apart and keeps falling
        /// afterwards. The info panel and medals wait until it drops below -1.
        /// </summary>
        bool revealDone = false;
        float selectorSpeed = 6.0f;
        float revealTimer = 0.3f;

        int selectedRegion = 0;
        bool transitioningOut = false;
        /// <summary>
        /// Seconds since Init. It gates the scroll slide (0.5 s), the camera follow (1 s) and the
        /// reveal start (2 s), and it drives the pulse and bob animations.
        /// </summary>
        float totalTime = 0.0f;
        /// <summary>
        /// Becomes true when scroll 0 is within 20 px of x 1200. It is only reset in Init. Input,
        /// the info panel and the map preview wait for it.
        /// </summary>
        bool scrollsDone = false;

        float previewTimer = 0.0f;

        /// <summary>
        /// A struct whose fields mostly hold Sprite references. Calls such as levels[i].SetVisible
        /// work on a copy returned by the list indexer, but the changes still land because they are
        /// made to the shared Sprite objects, not to struct fields.
        /// </summary>
        public struct LevelDot
        {
            public Vector2 position;
            public string filename;
            public Sprite marker;
            public Sprite status;
            public int region;
            public List<Sprite> pathMarkers;

            bool visible;

            /// <summary>
            /// Eases colour toward white if selected and light gray otherwise, at a rate of
            /// delta*10. At 60 fps that closes about 17% of the remaining difference each frame.
            /// Path dots are grown toward 1.5 scale only while the marker is visible. Each call
            /// forces status.Z to 0.951, overriding the Z set in RefreshLevelInfo.
            /// </summary>
            public void Update(float delta, bool selected)
            {
                Color useColor = Color.White;
                if(!selected)
                    useColor = Color.LightGray;
                marker.Color = Color.Lerp(marker.Color, useColor, delta * 10.0f);
                status.Color = Color.Lerp(status.Color, useColor, delta * 10.0f);
                status.Z = 0.951f;

                if(marker.Visible)
                {
                    marker.Scale = Vector2.Lerp(marker.Scale, Vector2.One, delta * 15.0f);

                    if(pathMarkers != null)
                    {
                        for(int i = 0; i < pathMarkers.Count; i++)
                            pathMarkers[i].Scale = Vector2.Lerp(pathMarkers[i].Scale, new Vector2(1.5f), delta * 5.0f);
                    }
                }
            }

            /// <summary>
            /// pathMarkers is null for the first dot and for any dot whose previous level was
            /// locked when the list was built, so this check is required.
            /// </summary>
            public void SetPathMarkersVisible(bool v)
            {
                if(pathMarkers != null)
                {
                    for(int i = 0; i < pathMarkers.Count; i++)
                        pathMarkers[i].Visible = v;
                }
            }

            /// <summary>
            /// Affects only the marker and the status icon. Path markers are switched separately.
            /// </summary>
            public void SetVisible(bool v)
            {
                status.Visible = v;
                marker.Visible = v;
            }
        }
        /// <summary>
        /// Parallel by index to the Levels info list that RefreshLevelInfo used, so selectedLevel
        /// indexes both.
        /// </summary>
        List<LevelDot> levels = new List<LevelDot>();
        /// <summary>
        /// Set from outside. Campaign hides lock icons, enables the note on the final level and the
        /// medal display, and lets the first eight levels be loaded directly on leaving.
        /// </summary>
        public GameStateType cachedNextState = GameStateType.Campaign;

        /// <summary>
        /// Creates the sprites once. Their positions, Z order and visibility are set in Init and
        /// Update.
        /// </summary>
        public LevelSelectState(ContentManager cm)
            : base(cm)
        {
            mapPreview = new MapPreview();

            for(int i = 0; i < scroll.Length; i++)
            {
                scroll[i] = new Sprite("UI/Map/scroll", content);
                scrollback[i] = new Sprite("whitepixel", content);
            }
            mapBack = new Sprite("UI/Map/map", content);
            mapBack.Z = 0.85f;
            mapBack.Origin = Vector2.Zero;

            for(int i = 1; i <= 16; i++)
                levelMusic.Add("Sound/menu_lvl_" + i.ToString());

            levelInfo = UIManager.Load("Content/UI/Map/levelinfo.xml", content);
            highlight = new Sprite("UI/Map/mapDark");
            levelSelector = new Sprite("UI/Map/unlocked_selected", content);
            back = new Sprite("UI/Map/background", content);
            back.Scale = Vector2.One;
            back.Z = 0.74f;

            title = new TextSprite();
            title.SetFont("SoupOfJustice50", Game1.content);
            title.Text = "Select Level";
            title.Color = Color.White;
            title.Origin = new Vector2(0.5f, 0.0f);
            title.DropShadowColor = Color.Black;
            title.DropShadowDist = 1.0f;


            noteText = new TextSprite();
            noteText.SetFont("SoupOfJustice25", Game1.content);
            noteText.Text = "Select Level";
            noteText.Color = Color.White;
            noteText.Origin = new Vector2(0.5f, 0.0f);
            noteText.DropShadowColor = Color.Black;
            noteText.DropShadowDist = 1.0f;
            note = new Sprite("MiscArt/Unlocks/note_back", Game1.content);
            note.RenderMode = Culler.RenderMode.ScreenSpace;

            airshipSelector = new Sprite("UI/Map/dirigible");
        }

        public override GameStateType StateType()
        {
            return GameStateType.LevelSelect;
        }

        bool WasLevelJustCompleted(string l)
        {
            // An empty name means no level was just completed.
            if(levelJustCompleted.Length == 0)
                return false;
            // The completed name may be a path, so both are matched by file name alone, as
            // SavedData matches its level entries.
            return System.IO.Path.GetFileNameWithoutExtension(l) == System.IO.Path.GetFileNameWithoutExtension(levelJustCompleted);
        }

        /// <summary>
        /// Rebuilds the dot list after asking Levels to refresh. The mode is taken from the
        /// ArmySelect state: Multiplayer or NetMultiplayerState selects the multiplayer list and
        /// index, and anything else selects the campaign ones. This also resets selectedLevel to
        /// the stored index for that mode.
        /// </summary>
        private void RefreshLevelInfo()
        {
            Levels.RefreshLevelInfo();

            // Old sprites must be hidden before the list is rebuilt, or they would keep rendering.
            ClearLevelDisplay();

            List<Levels.LevelInfo> infos = Levels.levelInfos;
            selectedLevel = campaignIndex;
            if((GameState.GetState(GameStateType.ArmySelect) as ArmySelectState).cachedNextState == GameStateType.Multiplayer ||
                (GameState.GetState(GameStateType.ArmySelect) as ArmySelectState).cachedNextState == GameStateType.NetMultiplayerState)
            {
                infos = Levels.multiplayerLevelInfos;
                selectedLevel = multiplayerIndex;
            }
            for(int i = 0; i < infos.Count; i++)
            {
                LevelDot dot = new LevelDot();
                dot.marker = new Sprite("UI/Map/unlocked", GameState.content);
                dot.marker.Show();
                dot.marker.Z = 0.877f;
                dot.marker.Position = infos[i].posOnMap;

                dot.status = new Sprite();
                dot.status.Show();

                // The sword-stab sheet has 4 frames. A level completed earlier starts on frame 3,
                // its final frame. The just-completed level starts on frame 0 so Update can play
                // it. Update(0) applies the chosen frame without advancing it.
                if(SavedData.IsLevelComplete(infos[i].filename))
                {
                    dot.status.SetTexture("UI/Map/sword_stab_anim_selected", GameState.content);
                    dot.status.NumOfAnimations = 1;
                    dot.status.NumOfFrames = 4;
                    if(!WasLevelJustCompleted(infos[i].filename))
                        dot.status.CurrFrame = 3;
                    else
                        dot.status.CurrFrame = 0;
                    dot.status.Update(0);
                    lastCompleted = i;
                }
                else if(SavedData.IsLevelLocked(infos[i].filename))
                {
                    // In the campaign, locked levels show no icon, and Update also hides their
                    // marker. Other modes show a lock.
                    if(cachedNextState == GameStateType.Campaign)
                        dot.status.Hide();
                    else
                        dot.status.SetTexture("UI/Map/locked_lock", GameState.content);
                }
                else
                {
                    dot.status.Hide();
                }

                dot.status.Z = dot.marker.Z + 0.01f;
                dot.status.Scale = new Vector2(1, 1);
                dot.status.Position = infos[i].posOnMap;


                dot.filename = infos[i].filename;
                dot.position = infos[i].posOnMap;
                dot.region = infos[i].region;
                // A path is drawn from the previous dot only if that level is unlocked. With
                // spacing 30, a distance of 100 gives numPath 3, with dots at t = 0, 1/3 and 2/3.
                // The first sits on the previous level and none sits on this one. Dots are rotated
                // along the path. They start hidden when the previous level was just completed, so
                // the reveal can show them one by one.
                if(i > 0 && !SavedData.IsLevelLocked(infos[i-1].filename))
                {
                    float dist = Vector2.Distance(dot.position, infos[i - 1].posOnMap);
                    float spacing = 30;
                    int numPath = (int)(dist / (float)spacing);
                    Vector2 dir = dot.position - infos[i-1].posOnMap;
                    float rot = (float)System.Math.Atan2(dir.Y, dir.X);
                    dot.pathMarkers = new List<Sprite>(numPath);
                    for(int j = 0; j < numPath; j++)
                    {
                        Sprite newDot = new Sprite("UI/Map/path_dot", GameState.content);
                        newDot.Position = Vector2.Lerp(infos[i - 1].posOnMap, dot.position, ((float)j / (float)numPath));
                        // Just below the marker, so path dots never draw over it.
                        newDot.Z = dot.marker.Z - 0.0001f;
                        if(WasLevelJustCompleted(infos[i - 1].filename))
                            newDot.Hide();
                        else
                            newDot.Show();
                        newDot.Rotation = rot;
                        dot.pathMarkers.Add(newDot);
                    }
                }
                levels.Add(dot);
            }
        }

        /// <summary>
        /// Hides every marker, status and path sprite, then empties both the path lists and the
        /// level list.
        /// </summary>
        private void ClearLevelDisplay()
        {
            for(int i = 0; i < levels.Count; i++)
            {
                levels[i].marker.Hide();
                levels[i].status.Hide();
                if(levels[i].pathMarkers != null)
                {
                    for(int j = 0; j < levels[i].pathMarkers.Count; j++)
                    {
                        levels[i].pathMarkers[j].Hide();
                    }
                    levels[i].pathMarkers.Clear();
                }
            }
            levels.Clear();

        }

        /// <summary>
        /// Requires selectedLevel + 1 &lt; levels.Count, or the list indexer throws. Update eases
        /// the airship back toward the selected dot on each frame that is not transitioning out.
        /// </summary>
        public void SetAirshipMarkerToNextLevel()
        {
            airshipSelector.Position = levels[selectedLevel + 1].position;
        }

        /// <summary>
        /// Resets per-visit state. The list must be rebuilt before the music choice, which reads
        /// lastCompleted, and before the airship placement, which reads levels[selectedLevel]. That
        /// placement needs at least one level and a stored index still in range.
        /// </summary>
        public override void Init()
        {
            revealDone = false;
            Game1.input.remoteIndex = -1;
            justCompleteDelay = 1.5f;

            transitioningOut = false;
            RefreshLevelInfo();

            music = SoundMgr.GetInstance(levelMusic[MoreMath.Clamp(lastCompleted, 0, levelMusic.Count - 1)]);
            music.IsLooped = true;
            music.Play();
            back.Show();
            title.Show();
            mapBack.Show();
            revealTimer = 0.5f;
            airshipSelector.Position = levels[selectedLevel].position + new Vector2(25, -50);

            // Starts centred and zoomed out to 0.75. Update zooms to 1.1 once the scrolls are
            // nearly open.
            ViewContext.Active.camera.SetCenter(ViewContext.Active.camera.halfScreenSize);
            ViewContext.Active.camera.Zoom = 0.75f;
            ViewContext.Active.camera.ZoomSpeed = 5.0f;
            ViewContext.Active.camera.MoveSpeed = 5.0f;

            levelSelector.Show();

            for(int i = 0; i < scroll.Length; i++)
            {
                // The scrolls start 50 px either side of centre, closed, so their backings hide
                // the map.
                if(i == 0)
                    scroll[i].Position = new Vector2(ViewContext.Active.camera.halfScreenSize.X + 50, -30);
                if(i == 1)
                    scroll[i].Position = new Vector2(ViewContext.Active.camera.halfScreenSize.X - 50, -30);
                scroll[i].Z = 0.95f;
                scroll[i].Show();

                scrollback[i].Show();
                scrollback[i].FilterMode = Renderable.Filter.Point;
            }
            airshipSelector.Show();

            totalTime = 0.0f;
            scrollsDone = false;
            base.Init();
        }

        /// <summary>
        /// Spawns a one-shot explosion effect at half scale. Release is called right after Start.
        /// </summary>
        private void Puff(Vector2 pos, float z)
        {
            GEffect eff = GEffect.LoadEffectFromFile("Content/Effects/shotexplode.txt", GameState.content);
            eff.Position = pos;
            eff.Z = z;
            eff.Scale = new Vector2(0.5f);
            eff.Show();
            eff.Start();
            eff.Release();
        }

        /// <summary>
        /// Re-applies layout and layering every frame, then either runs the selection and reveal
        /// logic or the outgoing transition. After that it updates the camera follow and the map
        /// preview.
        /// </summary>
        public override void Update(float delta)
        {
            GameState.SetWideScreen(0.0f);
            music.Volume = 1.0f;
            totalTime += delta;
            for(int i = 0; i < scroll.Length; i++)
            {
                scroll[i].Origin = Vector2.Zero;
                scroll[i].Size = new Vector2(108, 791);
                // After 0.5 s each scroll moves a delta*3 fraction of the remaining distance per
                // frame toward its open position.
                if(totalTime > 0.5f)
                {
                    if(i == 0)
                        scroll[i].Position = Vector2.Lerp(scroll[i].Position, new Vector2(1200, -30), delta * 3.0f);
                    if(i == 1)
                        scroll[i].Position = Vector2.Lerp(scroll[i].Position, new Vector2(0, -30), delta * 3.0f);
                }
                if(i == 0)
                    scrollback[i].Position = scroll[i].Position + new Vector2(80.0f, 0.0f);
                else
                    scrollback[i].Position = scroll[i].Position + new Vector2(40.0f, 0.0f);

                scroll[i].Z = 0.98f;
                scrollback[i].Z = scroll[i].Z - 0.0001f;
                scrollback[i].Size = ViewContext.Active.camera.screenSize * 1.5f;

                scrollback[i].Origin = Vector2.Zero;
                if(i == 1)
                    scrollback[i].Origin = new Vector2(1, 0);
                scrollback[i].Color = Color.Black;

            }

            // This threshold (20 px) is tighter than the 50 px one that triggers the camera zoom,
            // so the zoom starts slightly before input is allowed.
            if(System.Math.Abs(scroll[0].Position.X - 1200.0f) < 20.0f)
                scrollsDone = true;


            Game1.Sepia = 0.0f;
            title.Position = new Vector2(ViewContext.Active.camera.halfScreenSize.X, 55.0f);
            title.Z = mapBack.Z + 0.001f;

            note.Position = new Vector2(300, 50);
            note.Origin = Vector2.Zero;
            note.Z = 0.0f;
            note.Scale = new Vector2(1, 0.8f);

            noteText.Color = new Color(70, 25, 0);
            noteText.DropShadowDist = 0.0f;

            noteText.Position = note.Position + new Vector2(60.0f);
            noteText.Origin = Vector2.Zero;
            noteText.Text = "Congratulations!\n\nYou've completed the 13 missions\n(out of eventually 20+) in our \nalpha build.\n\nThanks for playing, we hope you\nhad an explosively good time!\n\nNow try out local multiplayer\nwith a friend or against the AI!";
            noteText.Visible = note.Visible;
            noteText.RenderMode = Culler.RenderMode.ScreenSpace;
            noteText.Z = note.Z + 0.001f;

            back.Color = Color.Black;
            back.Z = mapBack.Z - 0.0001f;
            back.Origin = new Vector2(0.5f, 0.5f);
            back.Position = ViewContext.Active.camera.Center;
            back.Size = new Vector2(2048, 1024);

            levelSelector.Z = 0.95f;

            airshipSelector.Z = 0.96f;
            airshipSelector.Scale = new Vector2(0.75f);
            
            if(!transitioningOut)
            {
                HideTransition(delta);

                Game1.Bloom = MoreMath.Lerp(Game1.Bloom, 0.0f, delta);
                Game1.Saturation = MoreMath.Lerp(Game1.Saturation, 1.0f, delta);
                Game1.BloomThreshold = MoreMath.Lerp(Game1.BloomThreshold, 1.0f, delta);
                Game1.BaseIntensity = MoreMath.Lerp(Game1.BaseIntensity, 1.0f, delta);
                Game1.Blur = MoreMath.Lerp(Game1.Blur, 1.0f, delta);

                if(System.Math.Abs(scroll[0].Position.X - 1200.0f) < 50.0f) {
                    ViewContext.Active.camera.SetDesiredCenter(ViewContext.Active.camera.halfScreenSize);
                    ViewContext.Active.camera.SetDesiredZoom(1.1f);
                }

                justCompleteDelay -= delta;

                // Locked levels and their paths are hidden. The dot after a just-completed level
                // stays hidden until revealDone.
                for(int i = 0; i < levels.Count; i++)
                {
                    bool vis = false;
                    if(!SavedData.IsLevelLocked(levels[i].filename))
                        vis = true;
                    else
                        levels[i].SetPathMarkersVisible(false);

                    if(i > 0 && WasLevelJustCompleted(levels[i - 1].filename) && !revealDone)
                        vis = false;

                    levels[i].SetVisible(vis);
                    levels[i].Update(delta, selectedLevel == i);

                    // The reveal runs in three stages for the dot after the just-completed one.
                    // First the previous dot's sword animation plays to its last frame, with a
                    // puff, a sound and a camera shake on the frame it arrives. Then path dots are
                    // shown in order, 0.25 s apart. Finally the dot itself is shown and selected.
                    if(totalTime > 2.0f)
                    {

                        if(i > 0 && WasLevelJustCompleted(levels[i - 1].filename))
                        {
                            // NumOfFrames - 1 is the final frame, 3 for the 4-frame sheet. Once it
                            // is reached, the next branch takes over on later frames.
                            if(levels[i - 1].status.CurrFrame != levels[i - 1].status.NumOfFrames - 1)
                            {
                                airshipSelector.Hide();
                                if(justCompleteDelay < 0.0f)
                                    levels[i - 1].status.Update(delta);
                                if(levels[i - 1].status.CurrFrame == levels[i - 1].status.NumOfFrames - 1)
                                {
                                    Puff(levels[i - 1].position, levels[i - 1].status.Z + 0.1f);
                                    SoundMgr.PlaySound("Sound/replaceShot", 0.35f, -0.5f, 0.0f);
                                    ViewContext.Active.camera.Shake(0.1f, 5.0f);
                                }
                            }
                            else if(levels[i].pathMarkers != null)
                            {
                                revealTimer -= delta;
                                bool noneLeft = true;
                                for(int j = 0; j < levels[i].pathMarkers.Count; j++)
                                {
                                    // Shows only the first hidden path dot per pass, then breaks.
                                    // Pitch rises by 0.1 per dot from -0.5, clamped to [-1, 1]:
                                    // dot 3 plays at -0.2.
                                    if(!levels[i].pathMarkers[j].Visible && revealTimer < 0)
                                    {
                                        revealTimer = 0.25f;
                                        Puff(levels[i].pathMarkers[j].Position, levels[i].pathMarkers[j].Z + 0.1f);
                                        SoundMgr.PlaySound("Sound/replaceShot", 0.35f, MoreMath.Clamp(-0.5f + j * 0.1f, -1, 1), 0.0f);
                                        levels[i].pathMarkers[j].Show();
                                        noneLeft = false;
                                        break;
                                    }
                                }
                                // Reached when no path dot was hidden and the timer has run out,
                                // so the last path dot had its own 0.25 s before the level dot
                                // appears.
                                if(noneLeft && i < levels.Count && revealTimer < 0)
                                {
                                    if(!revealDone)
                                    {
                                        Puff(levels[i].marker.Position, levels[i].marker.Z + 0.1f);
                                        levels[i].SetVisible(true);
                                        selectedLevel = i;
                                        SoundMgr.PlaySound("Sound/replaceShot", 0.35f, -0.5f, 0.0f);                                    
                                    }
                                    revealDone = true;
                                    airshipSelector.Show();
                                }
                            }
                            else
                                revealDone = true;

                            if(!revealDone && revealTimer > 0)
                            {
                                ViewContext.Active.camera.SetDesiredCenter(levels[selectedLevel].marker.Position - new Vector2(0, 10));
                            }
                        }
                    }

                    levels[i].status.Origin = new Vector2(0.5f, 0.9f);
                    levels[i].status.FPS = 15.0f;

                }
                // If the just-completed level is the last in the list, there is no next dot to
                // reveal. The sequence ends at once, and -1.1 opens the revealTimer < -1 gates
                // immediately.
                if(totalTime > 2.0f && !revealDone && levels.Count > 0 && WasLevelJustCompleted(levels[levels.Count - 1].filename))
                {
                    revealDone = true;
                    revealTimer = -1.1f;
                }
                levelSelector.Position = levels[selectedLevel].position;
                // Pulses by ±5%. sin(10t) completes a cycle about every 0.63 s.
                levelSelector.Scale = new Vector2(1.0f + (float)System.Math.Sin((double)totalTime * 10.0f) * 0.05f);
                
                // Places the panel 25 world units below the dot, converted to screen coordinates
                // because the panel is positioned in screen space.
                levelInfo.ScreenPosition = ViewContext.Active.camera.WorldToScreen(
                    levels[selectedLevel].position + new Vector2(0, 25));

                if(GamePad.GetState(PlayerIndex.One).IsConnected)
                    levelInfo.GetElementByName("button").SetTexture(Game1.GetImageForButton(Buttons.A, InputDevice.GamePad1));
                else
                    levelInfo.GetElementByName("button").SetTexture(Game1.GetImageForButton(Buttons.A, InputDevice.Keyboard));


                // Cycles through 3 animations at 5 steps per second. At totalTime 0.7, 3.5 % 3 =
                // 0.5, which truncates to animation 0.
                levelInfo.GetElementByName("button").Sprite.CurrAnimation = (int)((totalTime * 5) % 3.0f);
                // The panel appears only when no reveal is pending, or when one has ended and
                // revealTimer has fallen past -1. The scrolls must also be open and the state must
                // not be leaving.
                if(revealTimer < -1.0f || levelJustCompleted.Length <= 0)
                {
                    if(scrollsDone && !transitioningOut)
                    {
                        levelInfo.Show();
                        mapPreview.ShowAt(levels[selectedLevel], levelInfo.GetElementByName("preview").Sprite.Center);
                    }
                    else
                    {
                        levelInfo.Hide(true);
                    }
                }
                else
                {
                    levelInfo.Hide(true);
                }
                if(revealTimer > 1.0f)
                {
                    if(levelJustCompleted.Length > 0)
                    {
                        GameState.SetWideScreen(50.0f);
                    }
                }


                // Each medal is made transparent first, then shown only in the campaign and not
                // for the first level. earned is indexed by child index, so it must have at least
                // NumChildren entries.
                UIElement stars = levelInfo.GetElementByName("starcontainer");
                bool[] earned = SavedData.GetNumStarsFor(levels[selectedLevel].filename);
                for(int i = 0; i < stars.NumChildren; i++)
                {
                    stars.GetChild(i).Color = new Color(0, 0, 0, 0);



                    if(revealTimer < -1.0f || levelJustCompleted.Length == 0)
                    {
                        if(selectedLevel != 0 && cachedNextState == GameStateType.Campaign)
                        {
                            stars.GetChild(i).Color = Color.White;
                            if(earned[i])
                                stars.GetChild(i).SetTexture("UI/Map/medal");
                            else
                                stars.GetChild(i).SetTexture("UI/Map/medal_blank");
                        }
                    }
                }

                // The name comes from the same mode's list, indexed by selectedLevel and numbered
                // from 1. Index 2 shows as "3. ".
                List<Levels.LevelInfo> infos = Levels.levelInfos;
                if((GameState.GetState(GameStateType.ArmySelect) as ArmySelectState).cachedNextState != GameStateType.Campaign)
                    infos = Levels.multiplayerLevelInfos;


                if(SavedData.IsLevelComplete(levels[selectedLevel].filename))
                    levelInfo.GetElementByName("name").Text = (selectedLevel + 1).ToString() + ". " + infos[selectedLevel].completedName;
                else
                    levelInfo.GetElementByName("name").Text = (selectedLevel + 1).ToString() + ". " + infos[selectedLevel].uncompletedName;

                // The airship eases toward a point 65 units above the selected dot at delta*10,
                // then bobs by ±0.5 in y.
                Vector2 targetAirshipPos = levels[selectedLevel].position + new Vector2(0, -65);
                airshipSelector.Position = Vector2.Lerp(airshipSelector.Position, targetAirshipPos, delta * 10.0f);
                Vector2 airPos = airshipSelector.Position;
                airPos.Y += (float)System.Math.Sin((double)totalTime * 10.0f) * 0.5f;
                airshipSelector.Position = airPos;

                highlight.BlendMode = BlendMode.Additive;
                // The additive glow under the selected dot is shown only when the airship would
                // render, so it hides with the airship during the sword animation.
                highlight.Visible = airshipSelector.ShouldRender();
                highlight.Z = mapBack.Z + 0.0001f;
                highlight.Size = new Vector2(200, 256);
                highlight.Position = levels[selectedLevel].position + new Vector2(0, 10);
            }            
            else
            {
                // Leaving: the panel and preview are hidden, the airship drifts down onto the dot,
                // and the state change waits until ShowTransition reports that the transition has
                // finished.
                GameState.SetWideScreen(100.0f);
                levelInfo.Hide(true);
                airshipSelector.Position = Vector2.Lerp(airshipSelector.Position, levels[selectedLevel].position, delta);
                mapPreview.Hide();

                if(GameState.ShowTransition(delta))
                {
                    // In the campaign, levels at indexes 0 to 7 are loaded here. Indexes 0 to 4 go
                    // straight to Campaign, and indexes 5 to 7 still pass through ArmySelect.
                    // Every other case goes to ArmySelect without loading.
                    if(cachedNextState == GameStateType.Campaign && selectedLevel < 8)
                    {
                        string levelPath = "Content/Levels/" + levels[selectedLevel].filename + ".xml";

                        (GameState.GetState(GameStateType.ArmySelect) as ArmySelectState).cachedNextState = GameStateType.Campaign;
                        if(selectedLevel >= 5)
                            nextState = GameStateType.ArmySelect;
                        else
                            nextState = GameStateType.Campaign;

                        // Sets up players 0 and 1, creating them if absent. Each gets its input
                        // device from its index and available slots rebuilt from the slot
                        // definitions that are unlocked for this level, then its build UI is
                        // refreshed.
                        for(int i = 0; i < 2; i++)
                        {
                            if(!Structure.PlayerMap.ContainsKey(i))
                                Structure.PlayerMap.Add(i, new Player(i, content, WorldManager.world));
                            Structure.PlayerMap[i].availableSlots.Clear();
                            Structure.PlayerMap[i].InputDevice = (InputDevice)i;

                            List<SlotDef> currSlots = Slot.GetUnlockedSlotDefsFor(levelPath);

                            for(int s = 0; s < currSlots.Count; s++)
                            {
                                Slot sl = Structure.PlayerMap[i].FindSlotByName(currSlots[s].name);
                                Structure.PlayerMap[i].availableSlots.Add(sl);
                            }
                            Structure.PlayerMap[i].buildUI.RefreshBuildUI();
                        }
                        // The world is initialised only after both players' slots are set.
                        WorldManager.Init(levelPath);
                        MatchMaker.preferredWorld = levelPath;
                    }
                    else
                        nextState = GameStateType.ArmySelect;
                }
            }


            // Centres the camera 10% of the way from the selected dot toward the screen centre. A
            // dot at (200,300) with a half screen of (640,360) gives (244,306).
            if(totalTime > 1.0f)
            {
                ViewContext.Active.camera.SetDesiredCenter(
                    Vector2.Lerp(levels[selectedLevel].position,
                    ViewContext.Active.camera.halfScreenSize, 0.1f));
                    
            }

            // The preview updates only after any reveal has ended and the scrolls are open,
            // matching when the panel can show it.
            if(revealDone || levelJustCompleted.Length <= 0)
            {
                if(scrollsDone)
                    mapPreview.Update(delta);
            }

            base.Update(delta);
        }

        /// <summary>
        /// Stops the music and hides all sprites. It clears levelJustCompleted so the reveal does
        /// not replay, and stores the selection under the mode that RefreshLevelInfo will test on
        /// the next Init.
        /// </summary>
        public override void Shutdown()
        {
            mapPreview.Shutdown();
            highlight.Hide();
            for(int i = 0; i < scroll.Length; i++)
            {
                scroll[i].Hide();
                scrollback[i].Hide();


            }
            note.Hide();
            noteText.Hide();

            if(music != null)
                music.Stop();

            title.Hide();
            levelInfo.Hide();
            ViewContext.Active.camera.ZoomSpeed = 3.0f;
            levelJustCompleted = "";
            ClearLevelDisplay();
            back.Hide();
            mapBack.Hide();
            airshipSelector.Hide();
            levelSelector.Hide();
            if((GameState.GetState(GameStateType.ArmySelect) as ArmySelectState).cachedNextState == GameStateType.Multiplayer ||
                (GameState.GetState(GameStateType.ArmySelect) as ArmySelectState).cachedNextState == GameStateType.NetMultiplayerState)
            {
                multiplayerIndex = selectedLevel;
            }
            else
                campaignIndex = selectedLevel;
            base.Shutdown();
        }

        /// <summary>
        /// Only records the preferred world and sets the flag. Update performs the state change
        /// once the transition finishes.
        /// </summary>
        private void TransitionToArmySelect()
        {
            string levelPath = "Content/Levels/" + levels[selectedLevel].filename + ".xml";
            MatchMaker.preferredWorld = levelPath;
            transitioningOut = true;
        }

        /// <summary>
        /// Input is ignored while leaving, and also until the reveal is done or, when there is no
        /// reveal, until the scrolls are open.
        /// </summary>
        public override void handleGamepadButtonDown(InputDevice index, Buttons b)
        {
            if(!transitioningOut)
            {
                if(revealDone || ((levelJustCompleted.Length <= 0) && scrollsDone))
                {


                    if(b == Buttons.A)
                    {
                        // On the last campaign level, A toggles the note instead of leaving.
                        if(selectedLevel == levels.Count - 1 && cachedNextState == GameStateType.Campaign)
                        {
                            SoundMgr.PlaySound("Sound/select", 1.0f, 0.0f, 0.0f);
                            note.Visible = !note.Visible;
                        }
                        else
                        {
                            SoundMgr.PlaySound("Sound/select", 1.0f, 0.0f, 0.0f);
                            TransitionToArmySelect();
                        }
                    }
                    if(b == Buttons.B || b == Buttons.Start)
                        nextState = GameStateType.MainMenu;

                    // Picks the nearest unlocked dot whose direction has a dot product above 0.2
                    // with the pressed direction, which is within about 78 degrees of it. The
                    // result is then clamped to one step from the current index: if the nearest is
                    // index 7 from index 4, the selection moves to 5. If no dot qualifies, the
                    // selection stays where it is.
                    if(b == Buttons.DPadRight || b == Buttons.DPadUp || b == Buttons.DPadLeft || b == Buttons.DPadDown)
                    {
                        Vector2 keyDir = Microsoft.Xna.Framework.Vector2.Zero;
                        { if(b == Buttons.DPadRight) keyDir.X += 1; if(b == Buttons.DPadUp) keyDir.Y -= 1; if(b == Buttons.DPadLeft) keyDir.X -= 1; if(b == Buttons.DPadDown) keyDir.Y += 1; }

                        int closestIndex = selectedLevel;
                        float closestDist = float.MaxValue;

                        for(int i = 0; i < levels.Count; i++)
                        {
                            Vector2 dir = levels[i].position - levels[selectedLevel].position;
                            dir.Normalize();
                            if(Vector2.Dot(dir, keyDir) > 0.2f)
                            {
                                float dist = Vector2.Distance(levels[i].position, levels[selectedLevel].position);
                                if(dist < closestDist && !SavedData.IsLevelLocked(levels[i].filename))
                                {
                                    closestDist = dist;
                                    closestIndex = i;
                                }
                            }

                        }
                        closestIndex = MoreMath.Clamp(closestIndex, selectedLevel-1, selectedLevel+1);
                        if(closestIndex != selectedLevel)
                            SoundMgr.PlaySound("Sound/whoosh", 0.35f, -0.5f, 0.0f);
                        selectedLevel = closestIndex;
                        // Any directional move closes the note.
                        note.Visible = false;
                    }
                }
            }


            base.handleGamepadButtonDown(index, b);
        }

        



        /// <summary>
        /// Pressing H rebuilds the dots. This also resets selectedLevel to the stored index for the
        /// current mode.
        /// </summary>
        public override void handleKeyUp(Keys key)
        {
            if (key == Keys.H)
            {
                RefreshLevelInfo();
            }

            base.handleKeyUp(key);
        }

    }
}
