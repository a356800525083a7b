/*
 * Unit tests for the engine's building blocks, each starting from known state. They cover
 * post-office routing and global mail, and the source rectangles, sequence switching and frame
 * stepping of a hand-built sprite. They also run the XML game loader against both the shipped game
 * file and a temporary file. The sprite tests go through SheetOf, so their expected numbers follow
 * from its sheet layout and sequences.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Weltadex;
using Xunit;

namespace Weltadex.Tests
{
    /// <summary>
    /// The rules the jobs rest on: the post office, sequences and frames, and the game file loader.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void ThePostOfficeRoutesByLowerCasedNameAndDropsMailForUnknownBoxes()
        {
            Scene.Reset();
            int nBox = WeltadexPostOffice.RegisterMailbox("carriage");
            int nMixed = WeltadexPostOffice.RegisterMailbox("Mixed");
            // Recipient and sender names are matched lower-cased. "Carriage" reaches the
            // "carriage" box, and the sender is stored as "controls".
            WeltadexPostOffice.SendMail("Carriage", "Controls", 1, 0, "shake");
            WeltadexPostOffice.SendMail("carriage", "carriage", 1, 0, "move", null, 7);
            WeltadexPostOffice.SendMail("Mixed", "controls", 1, 0, "found");
            // Mail for a box nobody registered is dropped; the final assertion shows it does not
            // fall through to the global box.
            WeltadexPostOffice.SendMail("nobody", "controls", 1, 0, "lost");

            var messages = WeltadexPostOffice.MailBoxes[nBox].Messages;
            Assert.Equal(new[] { "shake", "move" }, messages.Select(m => m.sParamA));
            Assert.Equal(("controls", (string)null, 0), (messages[0].sFrom, messages[0].sParamB, messages[0].nParamA));
            Assert.Equal(7, messages[1].nParamA);
            Assert.Equal("found", Assert.Single(WeltadexPostOffice.MailBoxes[nMixed].Messages).sParamA);
            Assert.Equal(nMixed, WeltadexPostOffice.GetBoxNumber("MIXED"));
            Assert.Empty(WeltadexPostOffice.GlobalMailBox.Messages);

            // EmptyMailbox clears the list in place, so the messages reference taken earlier is
            // empty too.
            WeltadexPostOffice.EmptyMailbox(nBox);
            Assert.Empty(messages);
        }

        [Fact]
        public void GlobalMailGoesToItsOwnBoxAndIsRemovedBySender()
        {
            Scene.Reset();
            // "global" in any casing goes to GlobalMailBox, which has no box number of its own.
            WeltadexPostOffice.SendMail("GLOBAL", "Weltadex", 1, 0, "a");
            WeltadexPostOffice.SendMail("global", "logo", 1, 0, "b");
            WeltadexPostOffice.SendMail("Global", "weltadex", 1, 0, "c");
            WeltadexPostOffice.SendMail("global", "logo", 1, 0, "d");
            Assert.Equal(-1, WeltadexPostOffice.GetBoxNumber("global"));

            // Senders are matched without case, so both "Weltadex" and "weltadex" messages are
            // removed and the rest keep their order.
            WeltadexPostOffice.RemoveGlobalMessages("weltadex");
            Assert.Equal(new[] { "b", "d" }, WeltadexPostOffice.GlobalMailBox.Messages.Select(m => m.sParamA));
        }

        /// <summary>
        /// Builds a sheet 4 frames wide with 32x48 frames at 10 fps, a texture at the given
        /// offsets, three sequences and one instance. "up" is given start 5 and end 2 running
        /// forward, and "down" covers the same frames in reverse at 5 fps. Initialize adds a
        /// "default" sequence at index 0 and computes the source rectangles.
        /// </summary>
        static WeltadexSprite SheetOf(int nFrames, int nFramesWide, int nOffsetX, int nOffsetY)
        {
            WeltadexSprite sprite = new WeltadexSprite();
            sprite.data.sID = "sheet";
            sprite.data.nFrames = nFrames;
            sprite.data.nFramesWide = nFramesWide;
            sprite.data.nFramesHigh = 2;
            sprite.data.nFrameWidth = 32;
            sprite.data.nFrameHeight = 48;
            sprite.data.nFramesPerSec = 10;
            sprite.AddTexture("sheet", nOffsetX, nOffsetY);
            sprite.AddSequence(new SpriteSequence { sID = "up", nStartFrame = 5, nEndFrame = 2, nAnimDirection = 1, nFramesPerSec = 10 });
            sprite.AddSequence(new SpriteSequence { sID = "down", nStartFrame = 2, nEndFrame = 5, nAnimDirection = 2, nFramesPerSec = 5 });
            sprite.AddSequence("side", 1, 1, 4, 3, 0, 0);
            sprite.AddInstance("one", 0, 0, 0, 0);
            sprite.Initialize();
            return sprite;
        }

        [Fact]
        public void SourceRectanglesRunRowByRowFromTheFirstTexturesOffsets()
        {
            // Frame i sits at column i % 4 and row i / 4 from the offset (3, 5). Frame 3 is at x 3
            // + 3·32 = 99. Frame 5 is column 1, row 1, so (3 + 32, 5 + 48) = (35, 53). Only
            // nFrames rectangles are built, not wide times high.
            WeltadexSprite sprite = SheetOf(6, 4, 3, 5);
            Assert.Equal(6, sprite.data.srcRects.Count);
            Assert.Equal(new Rectangle(3, 5, 32, 48), sprite.data.srcRects[0]);
            Assert.Equal(new Rectangle(99, 5, 32, 48), sprite.data.srcRects[3]);
            Assert.Equal(new Rectangle(35, 53, 32, 48), sprite.data.srcRects[5]);
        }

        [Fact]
        public void SetAnimaSeqToCopiesTheBoundsAndStartsReverseSequencesAtTheEnd()
        {
            SpriteData data = SheetOf(6, 4, 0, 0).data;
            SpriteInstance instance = data.instances[0];
            // The default sequence covers every frame, 0 to 5.
            Assert.Equal(("default", 0, 0, 5), (data.sequences[0].sID, instance.nFrame, instance.nSeqStartFrame, instance.nSeqEndFrame));

            instance.fTotalElapsedTime = 0.3f;
            // A reverse sequence starts at its end frame. fTimePerFrame is 1 / 5 fps = 0.2, and
            // the 0.3 s already elapsed is dropped.
            data.SetAnimaSeqTo("down", 0);
            Assert.Equal((5, 2, 2, 5, 0.2f, 0f), (instance.nFrame, instance.nAnimDirection, instance.nSeqStartFrame,
                instance.nSeqEndFrame, instance.fTimePerFrame, instance.fTotalElapsedTime));

            // "up" was given 5 to 2 but is stored as 2..5, and because it runs forward it starts
            // on 2.
            data.SetAnimaSeqTo("up", 0);
            Assert.Equal((2, 1, 2, 5), (instance.nFrame, instance.nAnimDirection, instance.nSeqStartFrame, instance.nSeqEndFrame));

            data.SetAnimaSeqTo("side", 0);
            Assert.Equal((1, 1, 1, 4, 0.1f), (instance.nFrame, instance.nAnimDirection, instance.nSeqStartFrame,
                instance.nSeqEndFrame, instance.fTimePerFrame));

            // Sequence lookup matches the exact ID, unlike mail routing, so "Up" finds nothing and
            // throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => data.SetAnimaSeqTo("Up", 0));
        }

        [Fact]
        public void AnimateStepsOneFrameAtATimeKeepsTheRemainderAndNeverWraps()
        {
            SpriteData data = SheetOf(6, 4, 0, 0).data;
            SpriteInstance instance = data.instances[0];
            data.SetAnimaSeqTo("up", 0);

            // At 10 fps a frame lasts 0.1 s. 0.05 does not step. Adding 0.07 makes 0.12, which
            // steps once to 3 and leaves 0.02.
            Assert.False(instance.Animate(0.05f));
            Assert.True(instance.Animate(0.07f));
            Assert.Equal(3, instance.nFrame);
            Assert.Equal(0.02f, instance.fTotalElapsedTime, 4);
            // Even a long 0.5 s step moves only one frame, leaving 0.42. The next 0.11 reaches the
            // last frame, 5, which is then held, and later calls still return true.
            Assert.True(instance.Animate(0.5f));
            Assert.Equal(4, instance.nFrame);
            instance.Animate(0.11f);
            instance.Animate(0.11f);
            Assert.True(instance.Animate(0.11f));
            Assert.Equal(5, instance.nFrame);

            data.SetAnimaSeqTo("down", 0);
            // Reverse at 0.2 s a frame: the first three 0.21 calls step 5→4→3→2, and the last two
            // stay on 2.
            for (int i = 0; i < 5; i++)
                instance.Animate(0.21f);
            Assert.Equal(2, instance.nFrame);
        }

        [Fact]
        public void TheLoaderReadsTheShippedGameFile()
        {
            // The shipped file keeps its areas in file order and puts the only audio zone on
            // magic8.
            Scene.LoadGame();
            Assert.Equal(("Ask the Ball", 800, 600, false), (WeltadexGlobals.sGameName, WeltadexGlobals.nScreenWidth,
                WeltadexGlobals.nScreenHeight, WeltadexGlobals.bFullscreen));
            Assert.Equal(new[] { "CompanyLogo", "splash", "magic8" },
                WeltadexGlobals.PlayAreas.Cast<WeltadexPlayArea>().Select(area => area.sID));
            Assert.Equal(new[] { "table", "levers" }, Scene.Area("magic8").Layers.Select(layer => layer.sID));
            Assert.Equal(144, Scene.Sprite("CompanyLogo", "logo").data.instances[0].position.X);

            SpriteData controls = Scene.Sprite("magic8", "controls").data;
            Assert.Equal((40, 8, 5, 64, 96, 60, true), (controls.nFrames, controls.nFramesWide, controls.nFramesHigh,
                controls.nFrameWidth, controls.nFrameHeight, controls.nFramesPerSec, controls.bAI));
            // Sequences follow the default in file order, so sequences[1] is reset_arming;
            // direction 2 means reverse.
            Assert.Equal(new[] { "default", "reset_arming", "reset_reseting", "reset_done", "inquire_arming", "inquire_inquiring", "inquire_done" },
                controls.sequences.Select(sequence => sequence.sID));
            SpriteSequence arming = controls.sequences[1];
            Assert.Equal((20, 29, 2, 20), (arming.nStartFrame, arming.nEndFrame, arming.nAnimDirection, arming.nFramesPerSec));
            Assert.Equal(new[] { "inquire_down", "inquire_click", "reset_ball", "reset_up", "click" },
                controls.sounds.Select(sound => sound.sID));
            Assert.Equal(new[] { "music_lever", "sound_lever", "reset_lever", "inquire_lever" },
                controls.instances.Select(instance => instance.sID));
            Assert.Equal("controls", Scene.Sprite("magic8", "controls").textures[0].sAssetName);

            SpriteInstance phrase = Scene.Sprite("magic8", "phrases").data.instances[0];
            Assert.Equal((false, new Vector2(400, 224), new Vector2(80, 24), 0.2f),
                (phrase.bVisible, phrase.position, phrase.origin, phrase.fSortDepth));

            AudioZone zone = Assert.Single(WeltadexGlobals.AudioZones);
            Assert.Equal("music", zone.sMusic);
            Assert.Equal(new[] { "magic8" }, zone.sAreas);
        }

        [Fact]
        public void TheLoaderReadsTheOptionalElementsAndKeepsOnlyTheTitlesCase()
        {
            string sFile = Path.GetTempFileName();
            File.WriteAllText(sFile, @"<game>
  <header><major>2</major><minor>7</minor><title>Mixed Case</title><web>HTTP://Example.Test</web>
    <support>S</support><hints>H</hints><date>Today</date></header>
  <display><width>640</width><height>480</height><fullscreen>YES</fullscreen><switchable>yes</switchable></display>
  <playarea><playareaid>Hall</playareaid><layer><layerid>Floor</layerid>
    <sprite><spriteid>Tile</spriteid><frames>4</frames><frameswide>2</frameswide><frameshigh>2</frameshigh>
      <framewidth>8</framewidth><frameheight>8</frameheight><fps>30</fps>
      <asset><assetid>Tiles</assetid><xoffset>1</xoffset><yoffset>2</yoffset></asset>
      <sequence><sequenceid>Spin</sequenceid><start>3</start><end>1</end><direction>reverse</direction>
        <animastyle>pingpong</animastyle><delay>9</delay><fps>15</fps></sequence>
      <sound><soundid>Ding</soundid><frame>2</frame></sound>
      <instance><instanceid>First</instanceid><startseq>Spin</startseq><value>5</value><health>70</health>
        <angle>90</angle><x>10</x><y>20</y><depth>0.5</depth></instance>
    </sprite></layer></playarea>
</game>");
            Scene.Reset();
            WeltadexGlobals.sManaFile = sFile;
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German culture uses a comma as the decimal separator. Getting depth 0.5 back as 0.5
            // shows the loader parses numbers independently of culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            WeltadexGameLoader.LoadGame();
            CultureInfo.CurrentCulture = culture;
            File.Delete(sFile);

            // Every text value is lower-cased except the title, which keeps its case; "YES" and
            // "yes" both read as true.
            Assert.Equal((2, 7, "Mixed Case", "http://example.test", "s", "h", "today"), (WeltadexGlobals.nManaMajorVersion,
                WeltadexGlobals.nManaMinorVersion, WeltadexGlobals.sGameName, WeltadexGlobals.sWebsite,
                WeltadexGlobals.sSupportSite, WeltadexGlobals.sHintSite, WeltadexGlobals.sGameCreationDate));
            Assert.Equal((640, 480, true, true), (WeltadexGlobals.nScreenWidth, WeltadexGlobals.nScreenHeight,
                WeltadexGlobals.bFullscreen, WeltadexGlobals.bSwitchable));

            WeltadexSprite tile = Scene.Sprite("hall", "tile");
            Assert.Equal("floor", Scene.Area("hall").Layers[0].sID);
            Assert.Equal(("tiles", 1, 2), (tile.textures[0].sAssetName, tile.textures[0].nOffsetX, tile.textures[0].nOffsetY));
            // Frame 3 on a 2-wide sheet is column 1, row 1, so it sits at (1 + 8, 2 + 8).
            Assert.Equal(new Rectangle(9, 10, 8, 8), tile.data.srcRects[3]);
            Assert.False(tile.data.bAI);

            SpriteSequence spin = tile.data.sequences[1];
            // Start 3 and end 1 are stored as 1..3, and "reverse" and "pingpong" both read as 2.
            Assert.Equal(("spin", 1, 3, 2, 2, 9, 15), (spin.sID, spin.nStartFrame, spin.nEndFrame, spin.nAnimDirection,
                spin.nAnimationStyle, spin.nDelay, spin.nFramesPerSec));
            Assert.Equal(("ding", 2), (tile.data.sounds[0].sID, tile.data.sounds[0].nFrame));

            SpriteInstance first = tile.data.instances[0];
            // Angle 90 becomes π/2 radians. startseq Spin selects sequence 1, and because Spin
            // runs in reverse the instance starts on its end frame, 3.
            Assert.Equal(("first", 5, 70, MathHelper.PiOver2, new Vector2(10, 20), 0.5f, 3, 1), (first.sID, first.nValue,
                first.nHealth, first.fRadians, first.position, first.fSortDepth, first.nFrame, first.nSequence));
        }
    }
}
