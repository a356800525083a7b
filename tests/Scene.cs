/*
 * Test helpers that reset the engine's shared static state, load the game file into it, find areas
 * and sprites by ID, fake mouse input and advance a sprite by fixed steps. LoadGame calls Reset
 * first, so each test starts from empty collections and default volumes. Every helper reads or
 * writes WeltadexGlobals and WeltadexPostOffice, which is why the assembly attribute turns off
 * parallel test runs. Update feeds one running clock, so later calls always see later game time,
 * and LastMail reads back what the sprites posted.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Weltadex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Weltadex.Tests
{
    /// <summary>
    /// Reads the shipped game file through WeltadexGameLoader into the engine's static state, and
    /// drives sprites the way WeltadexPlayArea does: Load for the sound banks, Update at 60 a second.
    /// </summary>
    static class Scene
    {
        /// <summary>
        /// One clock shared by every Update call and every test. Reset never touches it, so total
        /// game time keeps growing from test to test while each step keeps the same length.
        /// </summary>
        static TimeSpan total = TimeSpan.Zero;
        /// <summary>
        /// 166667 ticks is 16.6667 ms, so 60 steps make about one second of game time.
        /// </summary>
        public static readonly TimeSpan Step = TimeSpan.FromTicks(166667);   // MonoGame's fixed step

        /// <summary>
        /// Empties the collections and restores the mouse and volumes, so areas, zones and
        /// mailboxes from an earlier test are not left behind when the game is loaded again.
        /// </summary>
        public static void Reset()
        {
            WeltadexGlobals.PlayAreas.Clear();
            WeltadexGlobals.AudioZones.Clear();
            WeltadexGlobals.currAudioZone = null;
            WeltadexGlobals.Mickey = new MouseState();
            // The volumes are restored because the lever tests change them through these globals.
            WeltadexGlobals.fMusicVolume = .30f;
            WeltadexGlobals.fSoundVolume = .60f;
            WeltadexPostOffice.MailBoxes.Clear();
            WeltadexPostOffice.GlobalMailBox.Messages.Clear();
        }

        public static void LoadGame()
        {
            Reset();
            // Names the game file for the loader that runs next.
            WeltadexGlobals.sManaFile = "weltadex.xml";
            WeltadexGameLoader.LoadGame();
        }

        /// <summary>
        /// Linear search in which the first area with a matching sID wins. An unknown ID throws
        /// ArgumentException carrying that ID, so a failing test names what it looked for.
        /// </summary>
        public static WeltadexPlayArea Area(string sID)
        {
            foreach (WeltadexPlayArea area in WeltadexGlobals.PlayAreas)
            {
                if (area.sID == sID) return area;
            }
            throw new ArgumentException(sID);
        }

        /// <summary>
        /// Searches the area's layers in order and returns the first sprite whose data ID matches.
        /// An unknown area ID or sprite ID throws ArgumentException.
        /// </summary>
        public static WeltadexSprite Sprite(string sAreaID, string sSpriteID)
        {
            foreach (PlayAreaLayer layer in Area(sAreaID).Layers)
            {
                foreach (WeltadexSprite sprite in layer.Sprites)
                {
                    if (sprite.data.sID == sSpriteID) return sprite;
                }
            }
            throw new ArgumentException(sSpriteID);
        }

        /// <summary>
        /// Opens the sprite's wave and sound banks through WeltadexSprite.Load. With no display
        /// there is no GraphicsDevice, so the textures are left out.
        /// </summary>
        public static WeltadexSprite WithSounds(WeltadexSprite sprite)
        {
            // Created once and kept across tests, since Reset leaves it alone.
            if (WeltadexGlobals.audio == null)
                WeltadexGlobals.audio = new AudioEngine("Content\\Audio\\weltadex.xgs");
            // Emptied before Load, so no texture is asked of the null ContentManager.
            sprite.textures.Clear();
            ContentManager content = null;
            sprite.Load(ref content);
            return sprite;
        }

        /// <summary>
        /// Builds each GameTime from the shared total and a one-step elapsed time. With three calls
        /// starting at a total of zero, the sprite sees totals of 1, 2 and 3 steps. When nTimes is
        /// zero or less, only the audio engine updates.
        /// </summary>
        public static void Update(WeltadexSprite sprite, int nTimes = 1)
        {
            for (int i = 0; i < nTimes; i++)
            {
                total += Step;
                sprite.Update(new GameTime(total, Step));
            }
            // Runs once per call, not once per step, and only after WithSounds has created the
            // engine.
            WeltadexGlobals.audio?.Update();
        }

        /// <summary>
        /// Only the left button can be pressed. The scroll value is zero and the other four buttons
        /// stay released.
        /// </summary>
        public static void Mouse(int x, int y, bool bPressed)
        {
            WeltadexGlobals.Mickey = new MouseState(x, y, 0,
                bPressed ? ButtonState.Pressed : ButtonState.Released,
                ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
        }

        /// <summary>
        /// The box must exist, because GetBoxNumber's result is used as an index without a check.
        /// Returns the newest message, or null when the box is empty.
        /// </summary>
        public static WeltadexMessage LastMail(string sBox)
        {
            var messages = WeltadexPostOffice.MailBoxes[WeltadexPostOffice.GetBoxNumber(sBox)].Messages;
            return messages.Count == 0 ? null : messages[messages.Count - 1];
        }
    }
}
