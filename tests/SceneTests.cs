/*
 * xUnit tests that load the shipped game file, step its sprites through Scene and check the
 * positions, frames, tints, sequences, volumes and mail that the sprite brains produce. Each test
 * loads the game afresh, so the tests can run in any order but never at the same time. The first
 * tests step single sprites in the logo, splash, magic8 and cursor scenes. The nested EightBall
 * class loads magic8 with its sound banks, fades it in, and offers lever pulls and a full inquiry
 * for the later tests. Results are read from sprite instance data, WeltadexGlobals, MediaPlayer
 * and the weltadex mailbox.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Weltadex;
using Xunit;

namespace Weltadex.Tests
{
    /// <summary>
    /// The scenes of the shipped game file, each brain reached through WeltadexSprite from neuron.dll.
    /// </summary>
    public class SceneTests
    {
        /// <summary>
        /// Every sprite in every area must have AI turned on, and each one is stepped once so that
        /// its brain runs. After that, each of the five names must have a mailbox, since
        /// GetBoxNumber gives -1 for a missing one.
        /// </summary>
        [Fact]
        public void EveryAiSpriteOfTheGameFileThinksThroughItsBrain()
        {
            Scene.LoadGame();
            foreach (WeltadexPlayArea area in WeltadexGlobals.PlayAreas)
            {
                foreach (WeltadexSprite sprite in area.Layers.SelectMany(layer => layer.Sprites))
                {
                    Assert.True(sprite.data.bAI, sprite.data.sID);
                    Scene.Update(sprite);
                }
            }
            foreach (string sID in new[] { "logo", "carriage", "eightball", "phrases", "controls" })
                Assert.NotEqual(-1, WeltadexPostOffice.GetBoxNumber(sID));
            // One step from black leaves the title's tint at 4 in each colour channel.
            Assert.Equal(new Color(4, 4, 4, 255), Scene.Sprite("splash", "title").data.instances[0].AlphaTint);
        }

        /// <summary>
        /// Measured in wall time as well as in steps. The loop sleeps 1 ms per step and gives up
        /// after 20 seconds of Stopwatch time.
        /// </summary>
        [Fact]
        public void TheLogoDropsWaitsForItsCueFadesAndMailsTheEngineToSplash()
        {
            Scene.LoadGame();
            // The weltadex mailbox must exist before LastMail reads it, because LastMail indexes
            // the box without a check.
            WeltadexPostOffice.RegisterMailbox("weltadex");
            WeltadexSprite logo = Scene.WithSounds(Scene.Sprite("CompanyLogo", "logo"));
            Stopwatch watch = Stopwatch.StartNew();
            TimeSpan landed = TimeSpan.Zero;
            while (Scene.LastMail("weltadex") == null && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Scene.Update(logo);
                // Records the first wall-clock moment the second instance reaches Y 305.
                if (landed == TimeSpan.Zero && logo.data.instances[1].position.Y == 305)
                    landed = watch.Elapsed;
                Thread.Sleep(1);
            }
            WeltadexMessage mail = Scene.LastMail("weltadex");
            Assert.Equal((1, 1, "splash"), (mail.nMsgType, mail.nFuncType, mail.sParamA));
            Assert.Equal(220, logo.data.instances[0].position.Y);
            Assert.Equal(305, logo.data.instances[1].position.Y);
            // Asks for more than 0.9 s rather than 1 s, which leaves slack for timing between the
            // landing check and the mail.
            Assert.True(watch.Elapsed - landed > TimeSpan.FromSeconds(0.9), "the biline cue lasts 1 s");
            Assert.Equal(new Color(0, 0, 0, 255), logo.data.instances[0].AlphaTint);
        }

        [Fact]
        public void TheTitleFadesInWaits180StepsFadesOutAndMailsTheEngineToMagic8()
        {
            // The range is 64 + 181 + 63 = 308 to 309, so the mail may land one step either way.
            Assert.InRange(StepsUntilTitleLeaves(false), 64 + 181 + 63, 64 + 181 + 64);
        }

        [Fact]
        public void ALeftClickCutsTheTitlesWaitShort()
        {
            // The click removes the wait, which leaves 127 to 129 steps.
            Assert.InRange(StepsUntilTitleLeaves(true), 64 + 63, 64 + 65);
        }

        /// <summary>
        /// Counts title updates until the engine mailbox gets a message. The cap of 2000 makes a
        /// missing mail end in an exception at the assertion instead of looping forever. The mouse
        /// stays at one spot, pressed or not, for the whole run.
        /// </summary>
        static int StepsUntilTitleLeaves(bool bClick)
        {
            Scene.LoadGame();
            WeltadexPostOffice.RegisterMailbox("weltadex");
            WeltadexSprite title = Scene.Sprite("splash", "title");
            Scene.Mouse(400, 300, bClick);
            int nSteps = 0;
            while (Scene.LastMail("weltadex") == null && nSteps < 2000)
            {
                Scene.Update(title);
                nSteps++;
            }
            Assert.Equal("magic8", Scene.LastMail("weltadex").sParamA);
            return nSteps;
        }

        [Fact]
        public void TheEightBallSceneFadesInFromBlack()
        {
            Scene.LoadGame();
            Scene.Mouse(400, 300, false);
            List<WeltadexSprite> sprites = Scene.Area("magic8").Layers.SelectMany(layer => layer.Sprites).ToList();
            // The layer order is asserted because each sprite is stepped in this order.
            Assert.Equal(new[] { "backplate", "carriage", "eightball", "phrases", "frontplate", "controls", "cursors" },
                sprites.Select(sprite => sprite.data.sID));
            sprites.ForEach(sprite => Scene.Update(sprite));
            Assert.All(sprites, sprite => Assert.Equal(new Color(4, 4, 4, 255), sprite.data.instances[0].AlphaTint));
            // Each sprite takes its 70 steps in turn, and that reaches full white.
            sprites.ForEach(sprite => Scene.Update(sprite, 70));
            Assert.All(sprites, sprite => Assert.Equal(Color.White, sprite.data.instances[0].AlphaTint));
        }

        [Fact]
        public void TheCursorFollowsTheMouseShowsFrame1OverALeverAndHidesAboveTheWindow()
        {
            Scene.LoadGame();
            WeltadexSprite cursors = Scene.Sprite("magic8", "cursors");
            SpriteInstance cursor = cursors.data.instances[0];
            var expected = new (int x, int y, int nFrame)[]
            {
                (70, 100, 1), (700, 100, 1), (70, 500, 1), (700, 500, 1),
                (400, 100, 0), (70, 300, 0), (10, 500, 0), (790, 100, 0), (70, 570, 0)
            };
            // The cursor copies the mouse position exactly. It shows frame 1 at the four lever
            // spots and frame 0 elsewhere, and it hides once y reaches -1, above the window.
            foreach (var (x, y, nFrame) in expected)
            {
                Scene.Mouse(x, y, false);
                Scene.Update(cursors);
                Assert.Equal((nFrame, new Vector2(x, y), true), (cursor.nFrame, cursor.position, cursor.bVisible));
            }
            Scene.Mouse(70, -1, false);
            Scene.Update(cursors);
            Assert.False(cursor.bVisible);
        }

        /// <summary>
        /// The eight-ball area with its sound banks open, faded in, every sprite stepped as its
        /// layer steps it.
        /// </summary>
        class EightBall
        {
            /// <summary>
            /// Every magic8 sprite in layer order, each with its sound banks open.
            /// </summary>
            public readonly List<WeltadexSprite> sprites;
            public readonly SpriteData controls, carriage, ball, phrases;

            public EightBall()
            {
                Scene.LoadGame();
                Scene.Mouse(400, 300, false);
                sprites = Scene.Area("magic8").Layers.SelectMany(layer => layer.Sprites).Select(Scene.WithSounds).ToList();
                controls = Scene.Sprite("magic8", "controls").data;
                carriage = Scene.Sprite("magic8", "carriage").data;
                ball = Scene.Sprite("magic8", "eightball").data;
                phrases = Scene.Sprite("magic8", "phrases").data;
                // These 70 rounds finish the fade-in before any lever is used.
                Step(70);
            }

            /// <summary>
            /// Each round steps every sprite once, so all sprites advance together instead of one
            /// running ahead.
            /// </summary>
            public void Step(int nTimes)
            {
                for (int i = 0; i < nTimes; i++)
                    sprites.ForEach(sprite => Scene.Update(sprite));
            }

            /// <summary>
            /// The button is down at (x, y) for exactly one round, then released with the mouse
            /// parked at (400, 300).
            /// </summary>
            public void Pull(int x, int y)
            {
                Scene.Mouse(x, y, true);
                Step(1);
                Scene.Mouse(400, 300, false);
            }

            /// <summary>
            /// First throws if no controls instance has this ID.
            /// </summary>
            public SpriteInstance Lever(string sID)
            {
                return controls.instances.First(instance => instance.sID == sID);
            }

            /// <summary>
            /// Pulls the inquire lever, then steps up to 3000 rounds until the phrase is visible at
            /// full white. 272 and 336 are taken as the carriage's and the ball's home X.
            /// </summary>
            public void Ask()
            {
                Pull(700, 450);
                for (int i = 0; i < 3000 && !(phrases.instances[0].bVisible && phrases.instances[0].AlphaTint == Color.White); i++)
                {
                    Step(1);
                    // A carriage at X 412 or 132 gives a shift of 140, which is the maximum the
                    // inquire test expects.
                    fMaxCarriageShift = Math.Max(fMaxCarriageShift, Math.Abs(carriage.instances[0].position.X - 272));
                    // Counts only while the carriage is away from 272, so both sprites resting at
                    // home does not count as following.
                    bBallFollowed |= carriage.instances[0].position.X != 272
                        && ball.instances[0].position.X - 336 == carriage.instances[0].position.X - 272;
                }
            }

            /// <summary>
            /// Both fields build up over every Ask on the same scene and are never reset.
            /// </summary>
            public float fMaxCarriageShift;
            public bool bBallFollowed;
        }

        [Fact]
        public void PullingTheInquireLeverShakesTheCarriageRollsTheBallAndShowsAPhrase()
        {
            EightBall scene = new EightBall();
            scene.Ask();
            Assert.Equal(140, scene.fMaxCarriageShift);
            Assert.True(scene.bBallFollowed);
            Assert.Equal(272, scene.carriage.instances[0].position.X);
            Assert.False(scene.ball.instances[0].bVisible);
            Assert.True(scene.phrases.instances[0].bVisible);
            Assert.InRange(scene.phrases.instances[0].nFrame, 0, 19);
            Assert.Equal((39, "inquire_done"), (scene.Lever("inquire_lever").nFrame, scene.Lever("inquire_lever").sSequence));
            scene.Pull(700, 450);
            scene.Step(30);
            Assert.Equal("inquire_done", scene.Lever("inquire_lever").sSequence);
        }

        [Fact]
        public void TheResetLeverIsLockedUntilAPhraseShowsThenBringsTheBallBack()
        {
            EightBall scene = new EightBall();
            scene.Pull(70, 450);
            scene.Step(30);
            Assert.Equal("default", scene.Lever("reset_lever").sSequence);
            scene.Ask();
            scene.Pull(70, 450);
            scene.Step(150);
            Assert.Equal((29, "reset_done"), (scene.Lever("reset_lever").nFrame, scene.Lever("reset_lever").sSequence));
            Assert.True(scene.ball.instances[0].bVisible);
            Assert.Equal((0, "reset_anima"), (scene.ball.instances[0].nFrame, scene.ball.instances[0].sSequence));
            Assert.False(scene.phrases.instances[0].bVisible);
            scene.Pull(700, 450);
            Assert.Equal("inquire_arming", scene.Lever("inquire_lever").sSequence);
        }

        [Fact]
        public void DraggingTheMusicLeverStepsItAndSetsTheMediaPlayerVolume()
        {
            EightBall scene = new EightBall();
            SpriteInstance lever = scene.Lever("music_lever");
            Assert.Equal(3, lever.nFrame);
            Scene.Mouse(70, 50, true);
            scene.Step(1);
            Assert.Equal(4, lever.nFrame);
            scene.Step(10);
            Assert.Equal((9, 1.0f, 1.0f), (lever.nFrame, WeltadexGlobals.fMusicVolume, MediaPlayer.Volume));
            Scene.Mouse(70, 170, true);
            scene.Step(10);
            Assert.Equal((0, 0f, 0f), (lever.nFrame, WeltadexGlobals.fMusicVolume, MediaPlayer.Volume));
        }

        [Fact]
        public void DraggingTheSoundLeverStepsItAndSetsTheSoundVolume()
        {
            EightBall scene = new EightBall();
            SpriteInstance lever = scene.Lever("sound_lever");
            Assert.Equal(15, lever.nFrame);
            Scene.Mouse(700, 170, true);
            scene.Step(10);
            Assert.Equal((10, 0f), (lever.nFrame, WeltadexGlobals.fSoundVolume));
            Scene.Mouse(700, 100, true);
            scene.Step(10);
            Assert.Equal((16, 0.67f), (lever.nFrame, WeltadexGlobals.fSoundVolume));
        }
    }
}
