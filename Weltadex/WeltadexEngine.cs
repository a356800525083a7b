/*
 * Hosts the game loop. The constructor sets up the graphics manager and registers the engine and
 * audio mailboxes. Initialize starts the audio engine, loads the game description into
 * WeltadexGlobals and sizes the window from it. The XNA base then calls LoadContent, which loads
 * the play area at nPlayIndex. On each active frame, Update reads the engine mailbox, switches
 * areas on PlayArea commands, empties the mailbox and updates the current area, and Draw renders
 * that area inside one sprite batch. While the window is inactive, sound and music are muted and
 * the area is neither updated nor drawn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Weltadex
{
    public enum TitleTrigger
    {
        Timed = 0,
        SoundFX,
        AIControled,
    }

    
    public class WeltadexEngine : Microsoft.Xna.Framework.Game
    {        
        /// <summary>
        /// These hold the volumes saved when the window loses focus, and they are put back when it
        /// regains focus.
        /// </summary>
        private float fPrevSoundVol;
        private float fPrevMusicVol;
        /// <summary>
        /// This is set on the first inactive frame, so later inactive frames do not overwrite the
        /// saved volumes with the zeros already applied.
        /// </summary>
        private bool bVolumedropped = false;
        private int nEngineMailbox = -1;
        private int nAudioMailbox = -1;

        public WeltadexEngine()
        {
            WeltadexGlobals.graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            nEngineMailbox = WeltadexPostOffice.RegisterMailbox("weltadex");
            nAudioMailbox = WeltadexPostOffice.RegisterMailbox("audio");            
        }
        /// <summary>
        /// Applies a back-buffer size and returns true, or returns false and leaves the device
        /// unchanged. A windowed size only has to fit the current desktop mode, so 800x600 passes
        /// on a 1920x1080 desktop. A full-screen size must equal one of the adapter's supported
        /// modes exactly.
        /// </summary>
        private bool InitGraphicsMode(int nWidth, int nHeight, bool bFullScreen)
        {
            if (bFullScreen == false)
            {
                if (nWidth <= GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width)
                {
                    if (nHeight <= GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height)
                    {
                        WeltadexGlobals.graphics.PreferredBackBufferWidth = nWidth;
                        WeltadexGlobals.graphics.PreferredBackBufferHeight = nHeight;
                        WeltadexGlobals.graphics.IsFullScreen = bFullScreen;
                        WeltadexGlobals.graphics.ApplyChanges();

                        return true;
                    }
                }
            }
            else
            {
                DisplayModeCollection dmc = GraphicsAdapter.DefaultAdapter.SupportedDisplayModes;
                foreach (DisplayMode dm in dmc)
                {
                    if (dm.Width == nWidth && dm.Height == nHeight)
                    {
                        WeltadexGlobals.graphics.PreferredBackBufferWidth = nWidth;
                        WeltadexGlobals.graphics.PreferredBackBufferHeight = nHeight;
                        WeltadexGlobals.graphics.IsFullScreen = bFullScreen;
                        WeltadexGlobals.graphics.ApplyChanges();

                        return true;
                    }
                }
            }
            return false;
        }
        protected override void Initialize()
        {
            // Start-up volumes come from whatever WeltadexGlobals holds before the game file is
            // read. Music goes through MediaPlayer and effects go through the "Default" category.
            WeltadexGlobals.audio = new AudioEngine("Content\\Audio\\weltadex.xgs");
            AudioCategory Music = WeltadexGlobals.audio.GetCategory("Music");
            AudioCategory SoundFX = WeltadexGlobals.audio.GetCategory("Default");
            MediaPlayer.Volume = WeltadexGlobals.fMusicVolume;
            SoundFX.SetVolume(WeltadexGlobals.fSoundVolume);            

            // Loading fills the screen size, full-screen flag, game name and play areas that the
            // following lines read, so it must stay ahead of InitGraphicsMode and the window
            // title.
            WeltadexGameLoader.LoadGame();
            if (!CheckIntegrity())
                Exit();

            // Index 0 is the first play area constructed, which is the logo scene when the display
            // element comes before every playarea element. It must be set before base.Initialize,
            // because XNA calls LoadContent from there.
            WeltadexGlobals.nPlayIndex = 0;

            InitGraphicsMode(WeltadexGlobals.nScreenWidth, WeltadexGlobals.nScreenHeight, WeltadexGlobals.bFullscreen);            

            IsFixedTimeStep = true;
            IsMouseVisible = false;                
            Window.Title = "Example Studio - " + WeltadexGlobals.sGameName;

            base.Initialize();
        }
        protected bool CheckIntegrity()
        {            
            foreach (WeltadexPlayArea PlayArea in WeltadexGlobals.PlayAreas)
            {
                if (PlayArea.CheckIntegrity() == false)
                    return false;
            }
            return true;
        }
        protected override void LoadContent()
        {            
            WeltadexGlobals.spriteBatch = new SpriteBatch(GraphicsDevice);
            ((WeltadexPlayArea)WeltadexGlobals.PlayAreas[WeltadexGlobals.nPlayIndex]).Load(this);
        }
        protected override void Update(GameTime gameTime)
        {
            // When the window is inactive, the sound is muted once and the pointer is shown;
            // nothing else is updated until focus returns.
            if (IsActive == false)
            {
                if (bVolumedropped == false)
                {
                    bVolumedropped = true;
                    fPrevMusicVol = WeltadexGlobals.fMusicVolume;
                    fPrevSoundVol = WeltadexGlobals.fSoundVolume;
                    WeltadexGlobals.fMusicVolume = 0.0f;
                    WeltadexGlobals.fSoundVolume = 0.0f;
                    MediaPlayer.Volume = WeltadexGlobals.fMusicVolume;
                    AudioCategory SoundFX = WeltadexGlobals.audio.GetCategory("Default");
                    SoundFX.SetVolume(WeltadexGlobals.fSoundVolume);
                }   
                this.IsMouseVisible = true;
            }
            else
            {
                // IsMouseVisible is made true only in the inactive branch, so here it marks the
                // first active frame after a mute. Example: music at 0.8 is saved, set to 0 while
                // inactive, and restored to 0.8 here.
                if (this.IsMouseVisible == true)
                {
                    this.IsMouseVisible = false;
                    bVolumedropped = false;
                    WeltadexGlobals.fMusicVolume = fPrevMusicVol;
                    WeltadexGlobals.fSoundVolume = fPrevSoundVol;
                    MediaPlayer.Volume = WeltadexGlobals.fMusicVolume;
                    AudioCategory SoundFX = WeltadexGlobals.audio.GetCategory("Default");
                    SoundFX.SetVolume(WeltadexGlobals.fSoundVolume);
                }
                if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                    this.Exit();

                WeltadexGlobals.Mickey = Mouse.GetState();             

                WeltadexPostOffice.RemoveGlobalMessages("weltadex");                

                int i;              

                // Only Command messages with the PlayArea function act. Every other message is
                // skipped here and still removed by EmptyMailbox below.
                for (i = 0; i < WeltadexPostOffice.MailBoxes[nEngineMailbox].Messages.Count; ++i)
                {
                    WeltadexMessage mail = WeltadexPostOffice.MailBoxes[nEngineMailbox].Messages[i];
                    switch (mail.nMsgType)
                    {
                        case (int)MessageType.Command:
                            switch (mail.nFuncType)
                            {
                                case (int)CommandFunc.PlayArea:
                                    // The name lookup ignores case, and an unknown name leaves the
                                    // current area running.
                                    int nPlayArea = GetPlayAreaIndex(mail.sParamA);
                                    if (nPlayArea == -1)
                                        break;
                                    // Other areas are unloaded first, so an old area's Unload,
                                    // which can stop the zone music, runs before the new area's
                                    // Load starts its own track. A target that is already loaded
                                    // stays loaded, and its Load returns without work.
                                    UnloadUnusedAreas(nPlayArea);
                                    ((WeltadexPlayArea)WeltadexGlobals.PlayAreas[nPlayArea]).Load(this);
                                    WeltadexGlobals.nPlayIndex = nPlayArea;
                                    break;
                            }
                            break;
                    }
                }

                //Delete processed messages
                WeltadexPostOffice.EmptyMailbox(nEngineMailbox);

                //Update the current playing area
                ((WeltadexPlayArea)WeltadexGlobals.PlayAreas[WeltadexGlobals.nPlayIndex]).Update(gameTime);
                WeltadexGlobals.audio.Update();                
                base.Update(gameTime);
            }
        }
        /// <summary>
        /// Returns the index of the first area whose sID equals the name ignoring case, or -1 if
        /// none does. For example, "companylogo" finds the logo scene registered as "CompanyLogo".
        /// </summary>
        private int GetPlayAreaIndex(string sAreaName)
        {
            for (int i = 0; i < WeltadexGlobals.PlayAreas.Count; ++i)
            {
                if (String.Compare(sAreaName, ((WeltadexPlayArea)WeltadexGlobals.PlayAreas[i]).sID, true) == 0)
                    return i;
            }
            return -1;
        }
        /// <summary>
        /// Unloads every loaded area except nNewArea, which is left as it is whether loaded or not.
        /// </summary>
        private void UnloadUnusedAreas(int nNewArea)
        {
            //Free up previous used area.            
            for (int i = 0; i < WeltadexGlobals.PlayAreas.Count; ++i)
            {
                if ((i != nNewArea) && (((WeltadexPlayArea)WeltadexGlobals.PlayAreas[i]).bAreaLoaded == true))
                    ((WeltadexPlayArea)WeltadexGlobals.PlayAreas[i]).Unload();
            }   
        }
        protected override void Draw(GameTime gameTime)
        {
            if (IsActive == false)
                return;
            GraphicsDevice.Clear(Color.Black);
            // One batch covers the whole area. BackToFront orders sprites by the layer depth their
            // draw calls pass, and NonPremultiplied blends textures that carry straight alpha.
            WeltadexGlobals.spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);            
            ((WeltadexPlayArea)WeltadexGlobals.PlayAreas[WeltadexGlobals.nPlayIndex]).Draw(gameTime);
            WeltadexGlobals.spriteBatch.End();
            base.Draw(gameTime);
        }
        /// <summary>
        /// Each play area owns a ContentManager and frees its assets in its own Unload, so nothing
        /// is released here.
        /// </summary>
        protected override void UnloadContent()
        {
            
        }
    }
}
