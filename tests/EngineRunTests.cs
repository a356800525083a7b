/*
 * Runs the real engine once as an xUnit class fixture, then checks what it recorded. EngineRun's
 * constructor resets the scene, points the engine at the game file and runs ScriptedEngine to the
 * end. ScriptedEngine overrides Update and Draw to work through numbered phases. It drives focus
 * changes and the window close with pushed SDL events, drives area changes with post-office mail,
 * and writes what it observes into EngineRun's fields. EngineRunTests only asserts on those
 * fields, so every test shares the one run, and a phase that never finishes leaves its fields at
 * their defaults.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Weltadex;
using Xunit;

namespace Weltadex.Tests
{
    /// <summary>
    /// Runs the real WeltadexEngine once, under Xvfb: through the logo (read back from the frame), out of focus and back, into
    /// the music zone, to an unknown area, out of the zone and between two areas of one zone, then closes the window, the
    /// window system's part played by SDL events.
    /// </summary>
    public class EngineRun
    {
        /// <summary>
        /// Written by ScriptedEngine during the run and read by the tests afterwards. logoPixel
        /// starts as the default Color, which equals Color.Transparent, and Draw uses that to take
        /// its reading only once.
        /// </summary>
        public Color logoPixel;
        public Color reflectionPixel;
        public string sAreaAfterLogo;
        public bool bLogoUnloaded;
        public string sWindowTitle;
        public Point backBuffer;
        public float[] fMuted;
        public bool bMouseShownWhileInactive;
        public float[] fRestored;
        public bool bMouseHiddenAgain;
        public MediaState stateInZone;
        public bool bRepeating;
        public MediaState stateOutOfZone;
        public string sAreaAfterUnknownArea;
        public MediaState stateInSameZone;
        public bool bSongDisposed;
        public bool bClosedByWindow;

        public EngineRun()
        {
            // The engine's globals are static and shared with the other tests in the process, so
            // the run starts from a reset scene.
            Scene.Reset();
            WeltadexGlobals.sManaFile = "weltadex.xml";
            // Run blocks until Exit is called or the quit event ends the loop; the using block
            // then disposes the game.
            using (ScriptedEngine game = new ScriptedEngine(this))
            {
                game.Run();
            }
        }
    }

    class ScriptedEngine : WeltadexEngine
    {
        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_PushEvent(byte[] sdlEvent);

        [DllImport("libSDL2-2.0.so.0")]
        static extern uint SDL_GetWindowID(IntPtr window);

        /// <summary>
        /// Queues the event SDL raises when the window system closes the window or moves the
        /// focus: SDL_QUIT (0x100), or SDL_WINDOWEVENT (0x200) with FOCUS_GAINED (12) or FOCUS_LOST (13).
        /// </summary>
        void Push(int nType, byte nWindowEvent)
        {
            // SDL2's SDL_Event union is 56 bytes. The type goes at offset 0, the window ID at 8
            // and the window event code at 12, following the SDL_WindowEvent layout.
            byte[] sdlEvent = new byte[56];
            BitConverter.GetBytes(nType).CopyTo(sdlEvent, 0);
            BitConverter.GetBytes(SDL_GetWindowID(Window.Handle)).CopyTo(sdlEvent, 8);
            sdlEvent[12] = nWindowEvent;
            SDL_PushEvent(sdlEvent);
        }

        readonly EngineRun run;
        /// <summary>
        /// Started while the engine is constructed, so the 60-second limit in Update covers the
        /// whole run, including content loading.
        /// </summary>
        readonly Stopwatch watch = Stopwatch.StartNew();
        /// <summary>
        /// Current step of the script. Phases 1 to 8 each finish once; 9 only waits for the quit
        /// event to end the run.
        /// </summary>
        int nPhase = 1;

        public ScriptedEngine(EngineRun run)
        {
            this.run = run;
        }

        /// <summary>
        /// Reads the frame back once the reflection has risen to meet the logo, before the fade.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            // Reads back only in phase 1 while the logo area is current, only before the first
            // reading, and only on a frame where instance 1 of the logo sprite is at Y 305.
            // Because the read comes after base.Draw, it sees this frame's pixels.
            if (nPhase == 1 && WeltadexGlobals.nPlayIndex == 0 && run.logoPixel == Color.Transparent
                && Scene.Sprite("CompanyLogo", "logo").data.instances[1].position.Y == 305)
            {
                Color[] pixel = new Color[1];
                GraphicsDevice.GetBackBufferData(new Rectangle(400, 260, 1, 1), pixel, 0, 1);
                run.logoPixel = pixel[0];
                GraphicsDevice.GetBackBufferData(new Rectangle(400, 345, 1, 1), pixel, 0, 1);
                run.reflectionPixel = pixel[0];
            }
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Without this guard, a phase whose condition never came true would keep the run and
            // the fixture waiting forever. Clearing bClosedByWindow makes the close test fail in
            // that case.
            if (watch.Elapsed > TimeSpan.FromSeconds(60))
            {
                run.bClosedByWindow = false;
                Exit();
                return;
            }
            switch (nPhase)
            {
                case 1:
                    // A play index other than 0 means the logo area has handed over. The area ID,
                    // the logo's unloaded flag, the title and the back-buffer size are recorded
                    // before focus is taken away.
                    if (WeltadexGlobals.nPlayIndex != 0)
                    {
                        run.sAreaAfterLogo = ((WeltadexPlayArea)WeltadexGlobals.PlayAreas[WeltadexGlobals.nPlayIndex]).sID;
                        run.bLogoUnloaded = !((WeltadexPlayArea)WeltadexGlobals.PlayAreas[0]).bAreaLoaded;
                        run.sWindowTitle = Window.Title;
                        run.backBuffer = new Point(GraphicsDevice.PresentationParameters.BackBufferWidth,
                            GraphicsDevice.PresentationParameters.BackBufferHeight);
                        Push(0x200, 13);
                        nPhase = 2;
                    }
                    break;
                case 2:
                    // The engine may notice the focus loss several updates later, so this phase
                    // waits for IsActive to drop. It then records the muted volumes and the mouse
                    // flag and gives focus back.
                    if (!IsActive)
                    {
                        run.fMuted = new[] { WeltadexGlobals.fMusicVolume, WeltadexGlobals.fSoundVolume, MediaPlayer.Volume };
                        run.bMouseShownWhileInactive = IsMouseVisible;
                        Push(0x200, 12);
                        nPhase = 3;
                    }
                    break;
                case 3:
                    if (IsActive)
                    {
                        run.fRestored = new[] { WeltadexGlobals.fMusicVolume, WeltadexGlobals.fSoundVolume, MediaPlayer.Volume };
                        run.bMouseHiddenAgain = !IsMouseVisible;
                        // Asks the engine's own mailbox to switch to magic8, the area the audio
                        // zone holds.
                        WeltadexPostOffice.SendMail("weltadex", "test", 1, 1, "magic8");
                        nPhase = 4;
                    }
                    break;
                // Runs one Update after the mail without waiting on any condition, then asks for
                // an area that doesn't exist.
                case 4:
                    run.stateInZone = MediaPlayer.State;
                    run.bRepeating = MediaPlayer.IsRepeating;
                    WeltadexPostOffice.SendMail("weltadex", "test", 1, 1, "nowhere");
                    nPhase = 5;
                    break;
                case 5:
                    // The ID is recorded only if the current area is loaded; the test expects
                    // magic8 to still be current after the unknown request.
                    if (((WeltadexPlayArea)WeltadexGlobals.PlayAreas[WeltadexGlobals.nPlayIndex]).bAreaLoaded)
                        run.sAreaAfterUnknownArea = ((WeltadexPlayArea)WeltadexGlobals.PlayAreas[WeltadexGlobals.nPlayIndex]).sID;
                    // splash is outside the zone, so phase 6 reads the player after leaving it.
                    WeltadexPostOffice.SendMail("weltadex", "test", 1, 1, "splash");
                    nPhase = 6;
                    break;
                case 6:
                    // From here on the zone holds splash too, so magic8 to splash stays in one zone.
                    run.stateOutOfZone = MediaPlayer.State;
                    WeltadexGlobals.AudioZones[0].sAreas.Add("splash");
                    WeltadexPostOffice.SendMail("weltadex", "test", 1, 1, "magic8");
                    nPhase = 7;
                    break;
                case 7:
                    // This move is from magic8 to splash inside one zone. Phase 8 checks that the
                    // music kept playing and that the song was not disposed.
                    WeltadexPostOffice.SendMail("weltadex", "test", 1, 1, "splash");
                    nPhase = 8;
                    break;
                case 8:
                    run.stateInSameZone = MediaPlayer.State;
                    run.bSongDisposed = WeltadexGlobals.currSoundtrack.IsDisposed;
                    // Set before the quit event, so it stays true only if the window close, and
                    // not the timeout, ends the run.
                    run.bClosedByWindow = true;
                    Push(0x100, 0);
                    nPhase = 9;
                    break;
            }
        }
    }

    public class EngineRunTests : IClassFixture<EngineRun>
    {
        readonly EngineRun run;

        public EngineRunTests(EngineRun run)
        {
            this.run = run;
        }

        [Fact]
        public void TheGameOpensAtTheFileSizeAndLeavesTheLogoAreaForSplash()
        {
            Assert.Equal("Example Studio - Ask the Ball", run.sWindowTitle);
            Assert.Equal(new Point(800, 600), run.backBuffer);
            Assert.Equal("splash", run.sAreaAfterLogo);
            Assert.True(run.bLogoUnloaded);
            Assert.Equal("magic8", run.sAreaAfterUnknownArea);
        }

        [Fact]
        public void TheLogoReflectionShowsFaintlyByItsAlphaOnceTheyMeet()
        {
            Assert.InRange(run.logoPixel.R, 200, 255);
            // The reflection's red must be roughly 14 to 16% of the logo's, with integer division
            // on both bounds. A logo red of 255 allows 36 to 41.
            Assert.InRange(run.reflectionPixel.R, run.logoPixel.R * 36 / 255, run.logoPixel.R * 41 / 255);
        }

        [Fact]
        public void LosingFocusMutesAndShowsTheMouseAndComingBackRestoresBoth()
        {
            Assert.Equal(new[] { 0f, 0f, 0f }, run.fMuted);
            Assert.True(run.bMouseShownWhileInactive);
            // The expected restore is music .30, sound .60, and the media player back at the music
            // volume.
            Assert.Equal(new[] { .30f, .60f, .30f }, run.fRestored);
            Assert.True(run.bMouseHiddenAgain);
        }

        [Fact]
        public void TheTrackPlaysOnRepeatInItsZoneAndStopsOutside()
        {
            Assert.Equal(MediaState.Playing, run.stateInZone);
            Assert.True(run.bRepeating);
            Assert.Equal(MediaState.Stopped, run.stateOutOfZone);
            Assert.Equal(MediaState.Playing, run.stateInSameZone);
            Assert.False(run.bSongDisposed);
        }

        [Fact]
        public void ClosingTheWindowEndsTheGame()
        {
            Assert.True(run.bClosedByWindow);
        }
    }
}
