/*
 * Builds the game's content tables from the XML file named by WeltadexGlobals.sManaFile, reading
 * it in one forward pass with an XmlTextReader. LoadGame hands each recognised element to a parser
 * that consumes the reader up to its matching end tag or the end of input. Nested parsers do the
 * same for layers, sprites, assets, sounds, sequences and instances, so each caller resumes just
 * after its child's closing tag. Header and display values go straight into WeltadexGlobals, play
 * areas register themselves there when constructed, and audio zones are appended to
 * WeltadexGlobals.AudioZones. A built-in logo scene is added as soon as the display section has
 * been read.
 */
using System;
using System.Linq;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Weltadex
{
    public static class WeltadexGameLoader
    {    
        /// <summary>
        /// Builds the logo play area in code rather than from the file. It reads nScreenWidth, so
        /// it centres correctly only after the display section has set that value: a width of 1024
        /// gives x = (1024 - 512) / 2 = 256.
        /// </summary>
        private static void AddLogoScene()
        {
            // The constructor adds the area to WeltadexGlobals.PlayAreas, so no further
            // registration is needed. Its mixed-case ID is still found by the engine's
            // case-insensitive lookup.
            WeltadexPlayArea NewArea = new WeltadexPlayArea();
            NewArea.sID = "CompanyLogo";

            PlayAreaLayer NewLayer = NewArea.AddLayer();
            NewLayer.sID = "Layer1";

            WeltadexSprite NewLogo = new WeltadexSprite("logo", 1, 1, 1, 512, 80, 60, true);
            int x = (WeltadexGlobals.nScreenWidth - 512) / 2;
            NewLogo.AddInstance("our_logo", x, -160, 0, 200, 0); //instance 0
            SpriteInstance reflection = NewLogo.AddInstance("reflection", x, 685, 0, 200, 0); //instance 1
            reflection.SetAlphaTint(255, 255, 255, 0);
            reflection.FlipVirtical();
            SpriteSound LogoSound = new SpriteSound();
            LogoSound.sID = "logo";
            LogoSound.nFrame = -1;
            NewLogo.AddSound(LogoSound);

            NewLayer.AddSprite(NewLogo);
        }
        /// <summary>
        /// This method will load the Weltadex game from the configured game file
        /// </summary>
        public static void LoadGame()
        {
            // A missing or malformed file makes Read throw, and the exception leaves LoadGame.
            XmlTextReader Reader = new XmlTextReader(WeltadexGlobals.sManaFile);
            XmlNodeType nType;

            string sCurrentElement = "";

            // With whitespace ignored, the parsers meet only element, text and end-element nodes,
            // so each text node belongs to the element opened just before it. A null XmlResolver
            // stops the reader from fetching external DTDs or entities.
            Reader.WhitespaceHandling = WhitespaceHandling.None;
            Reader.XmlResolver = null;

            //Check nodes
            while (Reader.Read())
            {
                nType = Reader.NodeType;

                // Element names are lowercased, so tag matching ignores case here and in every
                // nested parser. An unknown element is read past, and its children are seen one by
                // one at this level.
                if (nType == XmlNodeType.Element)
                {
                    sCurrentElement = Reader.Name.ToLower();
                    switch (sCurrentElement)
                    {
                        case "header":
                            ParsingHeader(ref Reader);
                            break;
                        case "display":
                            ParsingDisplay(ref Reader);
                            // The logo scene is added right after the display section because it
                            // needs the screen width. Its position in PlayAreas depends on how
                            // many playarea elements came before display.
                            AddLogoScene();
                            break;
                        case "playarea":
                            ParsingPlayarea(ref Reader);
                            break;
                        case "audiozone":
                            // Each audiozone element becomes a new entry, and duplicates are kept.
                            // A play area later uses the first zone that lists its ID.
                            WeltadexGlobals.AudioZones.Add(ParsingAudioZone(ref Reader));
                            break;
                    }
                }
            }
            if (Reader != null)
                Reader.Close();
        }


        /// <summary>
        /// Reads header children into WeltadexGlobals until the closing header tag or the end of
        /// input. Major and minor must be integers, or Convert.ToInt32 throws a FormatException. An
        /// empty element produces no text node and leaves its global unchanged.
        /// </summary>
        private static void ParsingHeader(ref XmlTextReader Reader)
        {
            XmlNodeType nType;
            string sCurrentText = "";
            string sElement = "";
            bool bExit = false;

            while (!bExit)
            {
                if (Reader.Read())
                {
                    nType = Reader.NodeType;

                    // sElement holds the most recent opening or closing tag name, and that name
                    // decides what the next text node sets.
                    if (nType == XmlNodeType.Element)
                        sElement = Reader.Name.ToLower();
                    else if (nType == XmlNodeType.Text)
                    {
                        // Only the title keeps its case. Web, support, hints and date values are
                        // stored lowercased.
                        sCurrentText = Reader.Value;
                        if (sElement != "title")
                            sCurrentText = sCurrentText.ToLower();
                        switch (sElement)
                        {
                            case "major":
                                WeltadexGlobals.nManaMajorVersion = Convert.ToInt32(sCurrentText);                                
                                break;
                            case "minor":
                                WeltadexGlobals.nManaMinorVersion = Convert.ToInt32(sCurrentText);
                                break;
                            case "title":
                                WeltadexGlobals.sGameName = sCurrentText;
                                break;
                            case "web":
                                WeltadexGlobals.sWebsite = sCurrentText;
                                break;
                            case "support":
                                WeltadexGlobals.sSupportSite = sCurrentText;
                                break;
                            case "hints":
                                WeltadexGlobals.sHintSite = sCurrentText;
                                break;
                            case "date":
                                WeltadexGlobals.sGameCreationDate = sCurrentText;
                                break;                            
                        }
                    }
                    else if (nType == XmlNodeType.EndElement)
                    {
                        sElement = Reader.Name.ToLower();
                        if (sElement == "header")
                            bExit = true;
                    }
                }
                else
                    bExit = true;
            }
        }
        /// <summary>
        /// Sets the full-screen and switchable flags and the screen size. A flag is true only for
        /// the text yes in any case, because the value is already lowercased; any other text, such
        /// as true, sets it false. Width and height must be integers.
        /// </summary>
        private static void ParsingDisplay(ref XmlTextReader Reader)
        {
            XmlNodeType nType;
            string sCurrentText = "";
            string sElement = "";
            bool bExit = false;


            while (!bExit)
            {
                if (Reader.Read())
                {
                    nType = Reader.NodeType;

                    if (nType == XmlNodeType.Element)
                        sElement = Reader.Name.ToLower();
                    else if (nType == XmlNodeType.Text)
                    {
                        sCurrentText = Reader.Value;
                        sCurrentText = sCurrentText.ToLower();
                        switch (sElement)
                        {
                            case "fullscreen":
                                if (sCurrentText.ToLower() == "yes")
                                    WeltadexGlobals.bFullscreen = true;
                                else
                                    WeltadexGlobals.bFullscreen = false;
                                break;
                            case "switchable":
                                if (sCurrentText.ToLower() == "yes")
                                    WeltadexGlobals.bSwitchable = true;
                                else
                                    WeltadexGlobals.bSwitchable = false;
                                break;
                            case "width":
                                WeltadexGlobals.nScreenWidth = Convert.ToInt32(sCurrentText);
                                break;
                            case "height":
                                WeltadexGlobals.nScreenHeight = Convert.ToInt32(sCurrentText);
                                break;
                        }
                    }
                    else if (nType == XmlNodeType.EndElement)
                    {
                        sElement = Reader.Name.ToLower();
                        if (sElement == "display")
                            bExit = true;
                    }
                }
                else
                    bExit = true;
            }
        }
        /// <summary>
        /// Collects one play area. The new area is already in WeltadexGlobals.PlayAreas once
        /// constructed, so nothing is returned. Its ID is stored lowercased.
        /// </summary>
        private static void ParsingPlayarea(ref XmlTextReader Reader)
        {
            XmlNodeType nType;
            string sCurrentText = "";
            string sElement = "";
            bool bExit = false;
            WeltadexPlayArea NewArea = new WeltadexPlayArea();

            while (!bExit)
            {
                if (Reader.Read())
                {
                    nType = Reader.NodeType;

                    if (nType == XmlNodeType.Element)
                    {
                        sElement = Reader.Name.ToLower();
                        switch (sElement)
                        {
                            // ParsingLayer reads through the layer's closing tag, so this loop
                            // never sees that end element and carries on with the next sibling.
                            case "layer":
                                ParsingLayer(ref Reader, ref NewArea);
                                break;                            
                        }
                    }
                    else if (nType == XmlNodeType.Text)
                    {
                        sCurrentText = Reader.Value;
                        sCurrentText = sCurrentText.ToLower();
                        switch (sElement)
                        {
                            case "playareaid":
                                NewArea.sID = sCurrentText;
                                break;
                            
                        }
                    }
                    else if (nType == XmlNodeType.EndElement)
                    {
                        sElement = Reader.Name.ToLower();
                        if (sElement == "playarea")
                            bExit = true;
                    }
                }
                else
                    bExit = true;
            }
        }
        /// <summary>
        /// The layer is appended to the area before its contents are read, so layer order matches
        /// the file even when a layer is empty. Sprites are added in the order their elements
        /// appear.
        /// </summary>
        private static void ParsingLayer(ref XmlTextReader Reader, ref WeltadexPlayArea PlayArea)
        {
            XmlNodeType nType;
            string sCurrentText = "";
            string sElement = "";
            bool bExit = false;
            PlayAreaLayer NewLayer = PlayArea.AddLayer();
            WeltadexSprite NewSprite;

            while (!bExit)
            {
                if (Reader.Read())
                {
                    nType = Reader.NodeType;

                    if (nType == XmlNodeType.Element)
                    {
                        sElement = Reader.Name.ToLower();
                        switch (sElement)
                        {
                            case "sprite":
                                NewSprite = ParsingSprite(ref Reader);
                                if (NewSprite != null)
                                    NewLayer.AddSprite(NewSprite);
                                break;
                        }
                    }
                    else if (nType == XmlNodeType.Text)
                    {
                        sCurrentText = Reader.Value;
                        sCurrentText = sCurrentText.ToLower();
                        switch (sElement)
                        {
                            case "layerid":
                                NewLayer.sID = sCurrentText;
                                break;
                        }
                    }
                    else if (nType == XmlNodeType.EndElement)
                    {
                        sElement = Reader.Name.ToLower();
                        if (sElement == "layer")
                            bExit = true;
                    }
                }
                else
                    bExit = true;
            }
        }
        /// <summary>
        /// Fills a new sprite from its child elements. Initialize and CheckIntegrity are called
        /// only after every child has been applied, that is, once the closing sprite tag or the end
        /// of input is reached.
        /// </summary>
        private static WeltadexSprite ParsingSprite(ref XmlTextReader Reader)
        {
            XmlNodeType nType;
            string sCurrentText = "";
            string sElement = "";
            bool bExit = false;
            WeltadexSprite NewSprite = new WeltadexSprite();

            SpriteSound newSFX;
            SpriteSequence newSeq;
            SpriteInstance newInst;

            while (!bExit)
            {
                if (Reader.Read())
                {
                    nType = Reader.NodeType;

                    if (nType == XmlNodeType.Element)
                    {
                        sElement = Reader.Name.ToLower();
                        // Sound, sequence, instance and asset children go to their own parsers,
                        // and each one consumes input up to its closing tag. The text cases below
                        // set sprite fields directly.
                        switch (sElement)
                        {
                            case "sound":
                                newSFX = ParsingSound(ref Reader);
                                NewSprite.AddSound(newSFX);                                
                                break;
                            case "sequence":
                                newSeq = ParsingSequence(ref Reader);                                
                                NewSprite.AddSequence(newSeq);
                                break;
                            case "instance":
                                newInst = ParsingInstance(ref Reader);

                                NewSprite.AddInstance(newInst);
                                break;
                            case "asset":
                                ParsingAsset(ref NewSprite, ref Reader);
                                break;                            
                        }
                    }
                    else if (nType == XmlNodeType.Text)
                    {
                        sCurrentText = Reader.Value;
                        sCurrentText = sCurrentText.ToLower();

                        switch (sElement)
                        {
                            case "spriteid":
                                NewSprite.data.sID = sCurrentText;
                                break;                            
                            // ai is true only for yes. The numeric fields that follow must be
                            // integers, or Convert.ToInt32 throws.
                            case "ai":
                                if (sCurrentText == "yes")
                                    NewSprite.data.bAI = true;
                                else
                                    NewSprite.data.bAI = false;
                                break;
                            case "frames":
                                NewSprite.data.nFrames = Convert.ToInt32(sCurrentText);
                                break;
                            case "frameswide":
                                NewSprite.data.nFramesWide = Convert.ToInt32(sCurrentText);
                                break;
                            case "frameshigh":
                                NewSprite.data.nFramesHigh = Convert.ToInt32(sCurrentText);
                                break;
                            case "framewidth":
                                NewSprite.data.nFrameWidth = Convert.ToInt32(sCurrentText);
                                break;
                            case "frameheight":
                                NewSprite.data.nFrameHeight = Convert.ToInt32(sCurrentText);
                                break;
                            case "fps":
                                NewSprite.data.nFramesPerSec = Convert.ToInt32(sCurrentText);
                                break;
                        }
                    }
                    else if (nType == XmlNodeType.EndElement)
                    {
                        sElement = Reader.Name.ToLower();
                        if (sElement == "sprite")
                            bExit = true;
                    }
                }
                else
                    bExit = true;
            }

            NewSprite.Initialize();
            NewSprite.CheckIntegrity();
            return NewSprite;
        }
        private static void ParsingItem(ref XmlTextReader Reader)
        {
        }
        /// <summary>
        /// Reads one texture reference with optional pixel offsets that default to 0. The reference
        /// is added to the sprite only when an assetid was given; an asset without one is dropped.
        /// The asset name is lowercased like every other value.
        /// </summary>
        private static void ParsingAsset(ref WeltadexSprite newSprite, ref XmlTextReader Reader)
        {
            XmlNodeType nType;
            string sCurrentText = "";
            string sElement = "";
            bool bExit = false;
            int nx = 0, ny = 0;
            string sAssetName = string.Empty;

            

            while (!bExit)
            {
                if (Reader.Read())
                {
                    nType = Reader.NodeType;

                    if (nType == XmlNodeType.Element)
                        sElement = Reader.Name.ToLower();
                    else if (nType == XmlNodeType.Text)
                    {
                        sCurrentText = Reader.Value;
                        sCurrentText = sCurrentText.ToLower();
                        switch (sElement)
                        {
                            case "assetid":
                                sAssetName = sCurrentText;
                                break;
                            case "xoffset":
                                nx = Convert.ToInt32(sCurrentText);
                                break;
                            case "yoffset":
                                ny = Convert.ToInt32(sCurrentText);
                                break;
                            
                        }
                    }
                    else if (nType == XmlNodeType.EndElement)
                    {
                        sElement = Reader.Name.ToLower();
                        if (sElement == "asset")
                            bExit = true;
                    }
                }
                else
                    bExit = true;
            }

            if (sAssetName != string.Empty)
                newSprite.AddTexture(sAssetName, nx, ny);
        }
        /// <summary>
        /// Returns a sound with its lowercased soundid and the frame number from its frame element.
        /// A field with no element keeps its SpriteSound default.
        /// </summary>
        private static SpriteSound ParsingSound(ref XmlTextReader Reader)
        {
            XmlNodeType nType;
            string sCurrentText = "";
            string sElement = "";
            bool bExit = false;
            SpriteSound SoundFX = new SpriteSound();

            while (!bExit)
            {
                if (Reader.Read())
                {
                    nType = Reader.NodeType;

                    if (nType == XmlNodeType.Element)
                        sElement = Reader.Name.ToLower();
                    else if (nType == XmlNodeType.Text)
                    {
                        sCurrentText = Reader.Value;
                        sCurrentText = sCurrentText.ToLower();
                        switch (sElement)
                        {
                            case "soundid":
                                SoundFX.sID = sCurrentText;
                                break;
                            case "frame":
                                SoundFX.nFrame = Convert.ToInt32(sCurrentText);
                                break;
                            
                        }
                    }
                    else if (nType == XmlNodeType.EndElement)
                    {
                        sElement = Reader.Name.ToLower();
                        if (sElement == "sound")
                            bExit = true;
                    }
                }
                else
                    bExit = true;
            }
            return SoundFX;
        }
        /// <summary>
        /// Builds one animation sequence. Direction and animastyle keywords are matched after
        /// lowercasing, and an unrecognised keyword leaves the field at its default. Start, end,
        /// delay and fps must be integers.
        /// </summary>
        private static SpriteSequence ParsingSequence(ref XmlTextReader Reader)
        {
            XmlNodeType nType;
            string sCurrentText = "";
            string sElement = "";
            bool bExit = false;
            SpriteSequence Seq = new SpriteSequence();

            while (!bExit)
            {
                if (Reader.Read())
                {
                    nType = Reader.NodeType;

                    if (nType == XmlNodeType.Element)
                        sElement = Reader.Name.ToLower();
                    else if (nType == XmlNodeType.Text)
                    {
                        sCurrentText = Reader.Value;
                        sCurrentText = sCurrentText.ToLower();
                        switch (sElement)
                        {
                            case "sequenceid":
                                Seq.sID = sCurrentText;
                                break;
                            case "start":
                                Seq.nStartFrame = Convert.ToInt32(sCurrentText);
                                break;
                            case "end":
                                Seq.nEndFrame = Convert.ToInt32(sCurrentText);
                                break;
                            case "direction":
                                switch (sCurrentText)
                                {
                                    case "forward":
                                        Seq.nAnimDirection = (int)AnimaDirection.forword;
                                        break;
                                    case "reverse":
                                        Seq.nAnimDirection = (int)AnimaDirection.reverse;
                                        break;
                                }
                                break;
                            case "animastyle":
                                switch (sCurrentText)
                                {
                                    case "group":
                                        Seq.nAnimationStyle = (int)AnimaStyles.group;
                                        break;
                                    case "repeat":
                                        Seq.nAnimationStyle = (int)AnimaStyles.repeat;
                                        break;
                                    case "pingpong":
                                        Seq.nAnimationStyle = (int)AnimaStyles.pingpong;
                                        break;
                                    case "playonce":
                                        Seq.nAnimationStyle = (int)AnimaStyles.playonce;
                                        break;
                                    case "timed_repeat":
                                        Seq.nAnimationStyle = (int)AnimaStyles.timed_repeat;
                                        break;
                                    // The text timed_pinpong is the keyword that selects
                                    // AnimaStyles.timed_pingpong.
                                    case "timed_pinpong":
                                        Seq.nAnimationStyle = (int)AnimaStyles.timed_pingpong;
                                        break;
                                }
                                break;
                            case "delay":
                                Seq.nDelay = Convert.ToInt32(sCurrentText);
                                break;
                            case "fps":
                                Seq.nFramesPerSec = Convert.ToInt32(sCurrentText);
                                break;
                        }
                    }
                    else if (nType == XmlNodeType.EndElement)
                    {
                        sElement = Reader.Name.ToLower();
                        if (sElement == "sequence")
                            bExit = true;
                    }
                }
                else
                    bExit = true;
            }
            return Seq;
        }
        /// <summary>
        /// Builds one placed copy of a sprite. Position and origin take whole numbers, angle is
        /// given in whole degrees and stored in radians, and depth is a decimal fraction.
        /// </summary>
        private static SpriteInstance ParsingInstance(ref XmlTextReader Reader)
        {
            XmlNodeType nType;
            string sCurrentText = "";
            string sElement = "";
            bool bExit = false;
            SpriteInstance Inst = new SpriteInstance();

            while (!bExit)
            {
                if (Reader.Read())
                {
                    nType = Reader.NodeType;

                    if (nType == XmlNodeType.Element)
                        sElement = Reader.Name.ToLower();
                    else if (nType == XmlNodeType.Text)
                    {
                        sCurrentText = Reader.Value;
                        sCurrentText = sCurrentText.ToLower();
                        switch (sElement)
                        {
                            case "instanceid":
                                Inst.sID = sCurrentText;
                                break;
                            case "visible":
                                if (string.Compare(sCurrentText, "yes", true) == 0)
                                    Inst.bVisible = true;
                                else                                
                                    Inst.bVisible = false;                                
                                break;
                            case "value":
                                Inst.nValue = Convert.ToInt32(sCurrentText);
                                break;
                            case "health":
                                Inst.nHealth = Convert.ToInt32(sCurrentText);
                                break;
                            case "startseq":
                                Inst.sSequence = sCurrentText;
                                break;
                            case "x":
                                Inst.position.X = Convert.ToInt32(sCurrentText);
                                break;
                            case "y":
                                Inst.position.Y = Convert.ToInt32(sCurrentText);
                                break;
                            case "originx":
                                Inst.origin.X = Convert.ToInt32(sCurrentText);
                                break;
                            case "originy":
                                Inst.origin.Y = Convert.ToInt32(sCurrentText);
                                break;
                            case "angle":
                                // Degrees are converted to radians: 90 becomes about 1.5708 and
                                // 180 about 3.1416.
                                Inst.fRadians = MathHelper.ToRadians(Convert.ToInt32(sCurrentText));
                                break;
                            case "depth":
                                // Invariant culture makes 0.5 parse the same on every system
                                // locale, where a comma-decimal locale would otherwise reject or
                                // misread it.
                                Inst.fSortDepth = (float)Convert.ToDouble(sCurrentText, System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            
                        }
                    }
                    else if (nType == XmlNodeType.EndElement)
                    {
                        sElement = Reader.Name.ToLower();
                        if (sElement == "instance")
                            bExit = true;
                    }
                }
                else
                    bExit = true;
            }
            return Inst;
        }
        /// <summary>
        /// Reads one audio zone. The track element names the song its areas play, and each area
        /// element adds one lowercased play-area ID. Play areas match these IDs exactly, so the
        /// logo scene's mixed-case ID never equals an entry here.
        /// </summary>
        private static AudioZone ParsingAudioZone(ref XmlTextReader Reader)
        {
            XmlNodeType nType;
            string sCurrentText = "";
            string sElement = "";
            bool bExit = false;
            AudioZone NewZone = new AudioZone();

            while (!bExit)
            {
                if (Reader.Read())
                {
                    nType = Reader.NodeType;

                    if (nType == XmlNodeType.Element)
                        sElement = Reader.Name.ToLower();
                    else if (nType == XmlNodeType.Text)
                    {
                        sCurrentText = Reader.Value;
                        sCurrentText = sCurrentText.ToLower();
                        switch (sElement)
                        {
                            case "track":
                                NewZone.sMusic = sCurrentText;
                                break;
                            case "area":
                                // Each repeated area element adds an entry, and duplicates are
                                // kept.
                                NewZone.sAreas.Add(sCurrentText);
                                break;

                        }
                    }
                    else if (nType == XmlNodeType.EndElement)
                    {
                        sElement = Reader.Name.ToLower();
                        if (sElement == "audiozone")
                            bExit = true;
                    }
                }
                else
                    bExit = true;
            }
            return NewZone;
        }
    }
}
