/*
 * Models a play area as an ordered list of layers, each holding an ordered list of sprites, and
 * passes load, update, draw and unload calls down that tree in list order. Every play area adds
 * itself to WeltadexGlobals.PlayAreas when constructed and owns a ContentManager for its assets
 * while loaded. On load, an area picks the audio zone that names it and starts or stops the
 * soundtrack to match.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace Weltadex
{
    public class PlayAreaLayer
    {
        public String sID;
        public List<WeltadexSprite> Sprites;
        public List<SpriteSound> Sounds;

        public PlayAreaLayer()
        {
            Sprites = new List<WeltadexSprite>();
            Sounds = new List<SpriteSound>();
        }

        public bool CheckIntegrity()
        {
            return true;
        }

        public void AddSprite(WeltadexSprite newSprite)
        {
            Sprites.Add(newSprite);
        }
        /// <summary>
        /// The owning area's ContentManager is passed by reference, and every sprite loads through
        /// it, so the area's Unload frees all of them together.
        /// </summary>
        public void Load(ref ContentManager Content)
        {
            for (int i = 0; i < Sprites.Count; ++i)
                Sprites[i].Load(ref Content);
        }
        public void Update(GameTime gametime)
        {
            for (int i = 0; i < Sprites.Count; ++i)
                Sprites[i].Update(gametime);
        }
        public void Draw(GameTime gametime)
        {
            for (int i = 0; i < Sprites.Count; ++i)
                Sprites[i].Draw(gametime);
        }
        public void Unload()
        {
            for (int i = 0; i < Sprites.Count; ++i)
                Sprites[i].Unload();
        }
    }
    public class WeltadexPlayArea
    {
        public string sID;
        public ContentManager Content;
        public List<PlayAreaLayer> Layers;
        public bool bAreaLoaded;
        public bool bOneTimeUse;

        /// <summary>
        /// Constructing an area has a global side effect: its index in PlayAreas is its creation
        /// order, and the engine uses that index as nPlayIndex.
        /// </summary>
        public WeltadexPlayArea()
        {
            Layers = new List<PlayAreaLayer>();
            WeltadexGlobals.PlayAreas.Add(this);
        }
        public PlayAreaLayer AddLayer()
        {
            PlayAreaLayer NewLayer = new PlayAreaLayer();
            Layers.Add(NewLayer);
            return NewLayer;
        }
        public bool CheckIntegrity()
        {
            return true;
        }
        /// <summary>
        /// Does nothing when the area is already loaded, so a repeated Load keeps the running
        /// soundtrack.
        /// </summary>
        public void Load(Game thisGame)
        {
            if (bAreaLoaded == false)
            {
                // A fresh ContentManager for each load keeps this area's assets separate, so
                // Unload frees them without touching other areas.
                Content = new ContentManager(thisGame.Services);
                Content.RootDirectory = "Content";
                int i;
                for (i = 0; i < Layers.Count; ++i)
                    Layers[i].Load(ref Content);

                //AUDIO ZONE
                AudioZone NewZone = null;
                bool bFound = false;
                // The first zone, in list order, whose area list contains this sID wins. The
                // comparison is exact and case-sensitive.
                for (int r = 0; r < WeltadexGlobals.AudioZones.Count; ++r)
                {
                    AudioZone currZone = WeltadexGlobals.AudioZones[r];
                    for (int z = 0; z < currZone.sAreas.Count; ++z)
                    {
                        if (currZone.sAreas[z] == sID)
                        {
                            NewZone = currZone;
                            bFound = true;
                            break;
                        }
                    }
                    if (bFound == true)
                        break;
                }
                if (bFound == true)
                {
                    // If this area's zone is already current, its song is left playing. Otherwise
                    // the old song stops and the new track is loaded through this area's Content
                    // and looped.
                    if (WeltadexGlobals.currAudioZone != NewZone)
                    {
                        if (WeltadexGlobals.currAudioZone != null)
                            MediaPlayer.Stop();
                        WeltadexGlobals.currAudioZone = NewZone;
                        WeltadexGlobals.currSoundtrack = Content.Load<Song>(NewZone.sMusic);
                        MediaPlayer.IsRepeating = true;
                        MediaPlayer.Play(WeltadexGlobals.currSoundtrack);
                    }
                }
                else
                {
                    // An area that belongs to no zone silences any music that was playing.
                    if (WeltadexGlobals.currAudioZone != null)
                    {
                        MediaPlayer.Stop();
                        WeltadexGlobals.currAudioZone = null;
                    }
                }
                bAreaLoaded = true;
            }
        }
        public void Update(GameTime gametime)
        {
            for (int i = 0; i < Layers.Count; ++i)
                Layers[i].Update(gametime);
        }
        public void Draw(GameTime gametime)
        {
            for (int i = 0; i < Layers.Count; ++i)
                Layers[i].Draw(gametime);
        }
        /// <summary>
        /// Call this only after Load, because Content is created there. The engine unloads only
        /// areas whose bAreaLoaded is set.
        /// </summary>
        public void Unload()
        {
            for (int i = 0; i < Layers.Count; ++i)
                Layers[i].Unload();
            //The zone's song goes with this area's content; the next area in the zone loads it again
            if ((WeltadexGlobals.currAudioZone != null) && (WeltadexGlobals.currAudioZone.sAreas.Contains(sID)))
            {
                MediaPlayer.Stop();
                WeltadexGlobals.currAudioZone = null;
            }
            Content.Unload();
            bAreaLoaded = false;
        }
    }
}
