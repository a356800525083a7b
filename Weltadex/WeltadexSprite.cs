/*
 * Slices a sprite sheet into equal frame rectangles, keeps named frame ranges with their own
 * speeds, and animates and draws any number of placed copies that share one sheet. WeltadexSprite
 * owns a SpriteData holding the rectangles, sequences, sounds and instances. Initialize builds the
 * rectangles from the first texture's offsets, prepends the default sequence and binds each
 * instance to its named sequence, so with the parameterless constructor the caller fills the data
 * first and then calls it. Load fetches textures and sound banks, Update runs either the plug-in
 * Think method or a one-shot sound cue, and Draw emits each visible instance with its current
 * frame rectangle. Each instance keeps its own frame and timer, so copies of one sprite animate
 * independently.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace Weltadex
{
    public class SpriteTexture
    {
        public Texture2D texture;
        public string sAssetName;
        public int nStartFrame;
        public int nEndFrame;
        /// <summary>
        /// Added to every rectangle in CalcSourceRecs, but only the offsets of textures[0] are read
        /// there.
        /// </summary>
        public int nOffsetX;
        public int nOffsetY;
        /// <summary>
        /// Set true by WeltadexSprite.Load once Content.Load has returned the texture.
        /// </summary>
        public bool bLoaded;

        public SpriteTexture()
        {
            nStartFrame = 0;
            nEndFrame = 0;
            nOffsetX = 0;
            nOffsetY = 0;
            bLoaded = false;
        }

        public bool CheckIntegrity()
        {
            return true;
        }
    }

    public class SpriteSound
    {
        public string sID;
        /// <summary>
        /// Used as a played flag by Update: any value other than -1 plays the cue once, and Update
        /// then sets it to -1.
        /// </summary>
        public int nFrame;

        /// <summary>
        /// Both banks are created in Load from files named after sID and are disposed in Unload.
        /// </summary>
        public SoundBank spriteSoundBank;
        public WaveBank spriteWaveBank;

        public bool CheckIntegrity()
        {
            return true;
        }

    }

    public class SpriteSequence
    {
        public string sID;              // Sequence identifier
        public int nAnimationStyle;     // Forward = 1, Backwards = 2
        public int nAnimDirection;      // Forward || Bckwards
        public int nStartFrame;         // Animation start frame
        public int nEndFrame;           // Animation end frame
        public int nDelay;
        public int nFramesPerSec;       // Frames per sec, 0 = global sprite nFramesPerSec
        public float fTimePerFrame;     // 1.0 / nFramesPerSec

        /// <summary>
        /// Start and end are stored in ascending order, so passing (9, 2) gives nStartFrame 2 and
        /// nEndFrame 9. Initialize then derives fTimePerFrame and a default direction.
        /// </summary>
        public SpriteSequence(string sName, int AnimaStyle, int AnimaDir, int nStartOn, int nEndOn, int nFPS)
        {
            sName.ToLower();
            sID = sName;
            nAnimationStyle = AnimaStyle;
            nAnimDirection = AnimaDir;
            if (nStartOn > nEndOn)
            {
                nStartFrame = nEndOn; nEndFrame = nStartOn;
            }
            else
            {
                nStartFrame = nStartOn; nEndFrame = nEndOn;
            }
            nFramesPerSec = nFPS;

            this.Initialize();
        }

        public SpriteSequence()
        {
        }

        /// <summary>
        /// Also called from WeltadexSprite.Initialize for every sequence, so sequences added as
        /// objects are normalised there. With nFramesPerSec 0 the float division yields positive
        /// infinity rather than throwing.
        /// </summary>
        public void Initialize()
        {
            fTimePerFrame = 1.0f / nFramesPerSec;

            if (nStartFrame > nEndFrame)
            {
                int nTemp = nEndFrame;
                nEndFrame = nStartFrame;
                nStartFrame = nTemp;
            }

            // A styled sequence with no direction becomes forward, e.g. the default sequence is
            // built with direction 0 and ends up as 1.
            if ((nAnimationStyle != 0) && (nAnimDirection == (int)AnimaDirection.none))
            {
                nAnimDirection = (int)AnimaDirection.forword;
            }
        }

        public bool CheckIntegrity()
        {
            return true;
        }
    }

    public class SpriteInstance
    {
        public string sID;
        public int nID;             // Index of Instance
        public Vector2 position;
        public Vector2 origin;
        public Vector2 velocity;
        public Vector2 scale;
        public bool bVisible;
        public int nValue;
        public int nHealth;
        public int nSequence;       // Index of sSequence item in sequences
        public string sSequence;
        public int nTextureIndex;
        /// <summary>
        /// Copied from the sequence by SetAnimaSeqTo; Animate treats 1 as forward and every other
        /// value as backward.
        /// </summary>
        public int nAnimDirection;  // Overright value for animation of the instance
        public int nFrame;          // Current Display Frame, MUST be in the Instance file
        /// <summary>
        /// Frame bounds copied from the bound sequence by SetAnimaSeqTo; Animate keeps nFrame
        /// inside them.
        /// </summary>
        public int nSeqStartFrame;
        public int nSeqEndFrame;
        public int nFramesPerSec;   // Overright value for animation of the instance
        public float fTotalElapsedTime; // for animation timer must be in instances
        public float fTimePerFrame;     // Must be in instance for time of each frame
        public float fRadians;
        /// <summary>
        /// Passed as the layer depth to SpriteBatch.Draw.
        /// </summary>
        public float fSortDepth;
        public Color AlphaTint;
        public SpriteEffects Effects;

        public SpriteInstance(string sName, float x, float y, float velocityX, float velocityY)
        {
            InitVars();

            sID         = sName;
            position.X  = x;         position.Y      = y;
            velocity.X  = velocityX; velocity.Y      = velocityY;
        }

        public SpriteInstance()
        {
            InitVars();
        }

        /// <summary>
        /// Shared by both constructors so every instance starts visible, unscaled, unrotated,
        /// opaque white and on frame 0 of the "default" sequence.
        /// </summary>
        public void InitVars()
        {
            nHealth = 100;
            nValue = 0;
            bVisible = true;
            sSequence = "default";
            nSequence = 0;
            nAnimDirection = (int)AnimaDirection.forword;
            nFrame = 0;
            fTotalElapsedTime = 0.0f;
            nTextureIndex = 0;
            origin.X = 0; origin.Y = 0;
            scale.X = 1; scale.Y = 1; // no scale
            fRadians = 0.0f; // no rotation
            fSortDepth = 0.5f;
            // An opaque white tint leaves the texture colours unchanged when drawn.
            AlphaTint = Color.White;
            Effects = SpriteEffects.None;
        }

        public bool CheckIntegrity()
        {
            return true;
        }

        /// <summary>
        /// Takes degrees and stores radians, the unit SpriteBatch.Draw expects.
        /// </summary>
        public void Rotate(float fRotation)
        {
            fRadians = MathHelper.ToRadians(fRotation);
        }

        public void Scale(float fScaleX, float fScaleY)
        {
            scale.X = fScaleX;
            scale.Y = fScaleY;
        }

        /// <summary>
        /// Assigns rather than combines the flag, so flipping one axis clears a flip on the other.
        /// </summary>
        public void FlipHorizontal()
        {
            Effects = SpriteEffects.FlipHorizontally;
        }

        public void FlipVirtical()
        {
            Effects = SpriteEffects.FlipVertically;
        }

        public void SetAlphaTint(byte nRed, byte nGreen, byte nBlue, byte nAlpha)
        {
            AlphaTint = new Color(nRed, nGreen, nBlue, nAlpha);
        }

        /// <summary>
        /// Steps at most one frame per call once the accumulated time exceeds fTimePerFrame, then
        /// keeps the remainder. With fTimePerFrame 0.1 and 0.12 seconds accumulated, nFrame goes up
        /// by one and 0.02 carries over. The sequence does not wrap: at nSeqEndFrame going forward
        /// (or nSeqStartFrame going backward) the step is undone and the frame stays put, though
        /// the result is still true.
        /// </summary>
        public bool Animate(float dElapsedSeconds)
        {
            bool bAnimated = false;
            fTotalElapsedTime += dElapsedSeconds;
            if (fTotalElapsedTime > fTimePerFrame)
            {
                bAnimated = true;
                if (nAnimDirection == (int)AnimaDirection.forword)
                {
                    nFrame += 1;
                    if (nFrame > nSeqEndFrame) nFrame -= 1;
                }
                else
                {
                    nFrame -= 1;
                    if (nFrame < nSeqStartFrame) nFrame += 1;
                }
                fTotalElapsedTime -= fTimePerFrame;
            }
            return bAnimated;
        }
    }

    public class SpriteData
    {
        /// <summary>
        /// One rectangle per sheet frame, indexed by SpriteInstance.nFrame in Draw.
        /// </summary>
        public List<Rectangle> srcRects = new List<Rectangle>();
        public List<SpriteInstance> instances = new List<SpriteInstance>();
        public List<SpriteSequence> sequences = new List<SpriteSequence>();
        public List<SpriteSound> sounds = new List<SpriteSound>();
        public int nSounds;
        public string sID;             // Name of sprite
        /// <summary>
        /// Reset to zero by RemoveAllInstances, whereas nLastInstanceID keeps counting, so instance
        /// IDs are never reused.
        /// </summary>
        public int nInstanceCount;      // Sprite numbering for control
        public int nLastInstanceID;
        public int nFrames;             // Number of sprites to animate, MUST be on the list
        public int nFramesWide;         // Textures frames going across
        public int nFramesHigh;         // Textures frames going down
        public int nFrameWidth;         // Based on Texture size
        public int nFrameHeight;        // Based on Texture sizes
        public int nFramesPerSec;       // Move through the animated sprites
        public float fTimePerFrame;
        public bool bAI;
        /// <summary>
        /// Stored by Update before the plug-in Think method runs, so the brain can read the current
        /// frame's time through this object.
        /// </summary>
        public GameTime gameTime;

        public SpriteData()
        {
            nInstanceCount = 0;
            nLastInstanceID = -1;
            nFrames = 0;
            nFramesWide = 0;
            nFramesHigh = 0;
            nFrameWidth = 0;
            nFrameHeight = 0;
            nFramesPerSec = 0;
            fTimePerFrame = 0.0f;
            bAI = false;
        }

        /// <summary>
        /// Exact, case-sensitive match on sID; the first match wins and -1 means no sequence has
        /// that name.
        /// </summary>
        public int GetSequenceIndex(string sSequenceName)
        {
            for (int i = 0; i < sequences.Count; i++)
            {
                if (sSequenceName == sequences[i].sID) return i;
            }
            return -1;
        }

        /// <summary>
        /// The name must match an existing sequence: otherwise the index is -1 and the list indexer
        /// throws. Copies the sequence timing and bounds into the instance so Animate never has to
        /// look the sequence up, then restarts the timer. Direction 2 starts on the end frame, any
        /// other direction on the start frame.
        /// </summary>
        public void SetAnimaSeqTo(string sSeqName, int nInstanceIndex)
        {
            instances[nInstanceIndex].sSequence = sSeqName;
            int nSeqSearched = GetSequenceIndex(sSeqName);

            instances[nInstanceIndex].nSequence = nSeqSearched;
            instances[nInstanceIndex].fTimePerFrame = sequences[nSeqSearched].fTimePerFrame;
            instances[nInstanceIndex].nAnimDirection = sequences[nSeqSearched].nAnimDirection;
            instances[nInstanceIndex].nFramesPerSec = sequences[nSeqSearched].nFramesPerSec;
            instances[nInstanceIndex].nSeqStartFrame = sequences[nSeqSearched].nStartFrame;
            instances[nInstanceIndex].nSeqEndFrame = sequences[nSeqSearched].nEndFrame;

            if (sequences[nSeqSearched].nAnimDirection == (int)AnimaDirection.reverse)
            {
                instances[nInstanceIndex].nFrame = sequences[nSeqSearched].nEndFrame;
            }
            else
            {
                instances[nInstanceIndex].nFrame = sequences[nSeqSearched].nStartFrame;
            }
            instances[nInstanceIndex].fTotalElapsedTime = 0.0f;
        }
    }

    public class WeltadexSprite
    {
        public List<SpriteTexture> textures = new List<SpriteTexture>();
        public SpriteData data = new SpriteData();
        public SpriteBatch spriteBatch;
        System.Type SpriteBrain;
        object oBrain;
        System.Reflection.MethodInfo ThinkMethInfo;
        object[] Params;

        public WeltadexSprite(string sAssetName, int nFrames, int nFramesWide, int nFramesHigh,
            int nFrameWidth, int nFrameHeight, int nFramesPerSec, bool bHasAI)
        {
            data.nSounds = 0;
            data.sID = sAssetName;
            data.nInstanceCount = 0;
            data.nFrames = nFrames;
            data.nFramesWide = nFramesWide;
            data.nFramesHigh = nFramesHigh;
            data.nFrameWidth = nFrameWidth;
            data.nFrameHeight = nFrameHeight;
            data.nFramesPerSec = nFramesPerSec;
            data.bAI = bHasAI;

            this.Initialize();
        }

        public WeltadexSprite()
        {
        }

        /// <summary>
        /// Order matters: a texture must exist before CalcSourceRecs reads textures[0], and the
        /// default sequence must be at index 0 before instances are bound. A frame rate of 0 is
        /// raised to 1 so the division cannot yield infinity.
        /// </summary>
        public void Initialize()
        {
            if (data.nFramesPerSec == 0) data.nFramesPerSec = 1;
            data.fTimePerFrame = 1.0f / data.nFramesPerSec;

            if (textures.Count == 0)
                this.AddTexture(data.sID);
            this.CalcSourceRecs();
            this.AddDefaultSequence();
            for (int i = 0; i < data.sequences.Count; i++)
            {
                data.sequences[i].Initialize();
            }
            for (int i = 0; i < data.instances.Count; i++)
            {
                string sSeqName = data.instances[i].sSequence;
                // An empty sequence name falls back to the default sequence that
                // AddDefaultSequence just inserted.
                if (sSeqName == string.Empty) sSeqName = "default";
                data.SetAnimaSeqTo(sSeqName, i);
            }
            if (data.bAI)
            {
                this.ImplantBrain();
            }
        }

        /// <summary>
        /// Frames are numbered row by row across the sheet. With nFramesWide 4, nFrameWidth 32 and
        /// nFrameHeight 48, frame 6 lies at column 6 % 4 = 2 and row 6 / 4 = 1, giving X 64 and Y
        /// 48 before the offsets are added. Rectangles are appended to srcRects, which is not
        /// cleared first.
        /// </summary>
        void CalcSourceRecs()
        {
            int OffsetX = textures[0].nOffsetX;
            int OffsetY = textures[0].nOffsetY;
            for (int nFrameIndex = 0; nFrameIndex < data.nFrames; nFrameIndex++)
            {
                Rectangle temp = new Rectangle();
                temp.X = (nFrameIndex % data.nFramesWide) * data.nFrameWidth;     
                temp.X = temp.X + OffsetX;
                temp.Y = (nFrameIndex / data.nFramesWide) * data.nFrameHeight;
                temp.Y = temp.Y + OffsetY;
                temp.Width = data.nFrameWidth;
                temp.Height = data.nFrameHeight;

                data.srcRects.Add(temp);
            }
        }

        /// <summary>
        /// Returns false if any sheet dimension, the frame count or the frame rate is zero, the ID
        /// is empty, or there are no textures.
        /// </summary>
        public bool CheckIntegrity()
        {
            if (   (data.nFrameHeight == 0)
                    || (data.nFrameWidth == 0)
                    || (data.nFrames == 0)
                    || (data.nFramesHigh == 0)
                    || (data.nFramesWide == 0)
                    || (data.nFramesPerSec == 0)
                    || (data.sID == string.Empty)
                    || (textures.Count == 0)
            )
            {
                return false;
            }

            return true;
        }

        public void AddTexture(string sAsset)
        {
            SpriteTexture newTexture = new SpriteTexture();

            newTexture.sAssetName = sAsset;
            textures.Add(newTexture);
        }

        public void AddTexture(string sAsset, int nOffsetX, int nOffsetY)
        {
            SpriteTexture newTexture = new SpriteTexture();

            newTexture.sAssetName = sAsset;
            newTexture.nOffsetX = nOffsetX;
            newTexture.nOffsetY = nOffsetY;
            textures.Add(newTexture);
        }

        /// <summary>
        /// Built as frames (nFrames - 1) down to 0, which the constructor reorders to 0 through
        /// nFrames - 1 and Initialize makes forward. Inserted at index 0 so "default" resolves to
        /// the first sequence.
        /// </summary>
        void AddDefaultSequence()
        {
            SpriteSequence newSequence = new SpriteSequence("default", (int)AnimaStyles.repeat,
                    (int)AnimaDirection.none, data.nFrames - 1, 0, data.nFramesPerSec);

            data.sequences.Insert(0, newSequence);
        }

        public void AddSequence(string sName, int nStyle, int nStartFrame, int nEndFrame,
        int nFirst, int nTime, int nFramesPerSec)
        {
            // A frame rate of 0 means the sequence inherits the sprite's global rate.
            if (nFramesPerSec == 0) nFramesPerSec = data.nFramesPerSec;

            SpriteSequence newSequence = new SpriteSequence(sName, nStyle, (int)AnimaDirection.none, nStartFrame, nEndFrame, nFramesPerSec);

            data.sequences.Add(newSequence);
        }

        public void AddSequence(SpriteSequence newSequence)
        {
            // Only the timing is derived here; the bounds and direction are normalised when
            // WeltadexSprite.Initialize calls SpriteSequence.Initialize.
            newSequence.fTimePerFrame = 1.0f / newSequence.nFramesPerSec;
            data.sequences.Add(newSequence);
        }

        public void AddSound(SpriteSound newSound)
        {
            data.sounds.Add(newSound);
            data.nSounds += 1;
        }

        /// <summary>
        /// IDs start at 0 because nLastInstanceID begins at -1. The instance is not bound to a
        /// sequence here, so its fTimePerFrame and frame bounds stay at zero until SetAnimaSeqTo
        /// runs for it, for example through Initialize.
        /// </summary>
        public SpriteInstance AddInstance(string sName, float x, float y,
                                                float velocityX, float velocityY)
        {
            SpriteInstance newInstance;

            newInstance = new SpriteInstance(sName, x, y, velocityX, velocityY);
            data.nInstanceCount += 1;
            data.instances.Add(newInstance);
            data.nLastInstanceID += 1;
            newInstance.nID = data.nLastInstanceID;
            return newInstance;
        }

        public SpriteInstance AddInstance(string sName, float x, float y,
                                            float velocityX, float velocityY, string sStartSequence)
        {
            SpriteInstance newInstance;

            newInstance = this.AddInstance(sName, x, y, velocityX, velocityY);
            // Sets only nSequence; an unknown name leaves the index at 0, which is the default
            // sequence once Initialize has run.
            SetSequenceIndex(newInstance, sStartSequence);
            return newInstance;
        }

        public SpriteInstance AddInstance(string sName, float x, float y,
                                            float velocityX, float velocityY, float fSortDepth)
        {
            SpriteInstance newInstance;

            newInstance = this.AddInstance(sName, x, y, velocityX, velocityY);
            newInstance.fSortDepth = fSortDepth;
            return newInstance;
        }

        public SpriteInstance AddInstance(string sName, float x, float y,
                                            float velocityX, float velocityY, string sStartSequence, float fSortDepth)
        {
            SpriteInstance newInstance;

            newInstance = this.AddInstance(sName, x, y, velocityX, velocityY);
            SetSequenceIndex(newInstance, sStartSequence);
            newInstance.fSortDepth = fSortDepth;
            return newInstance;
        }

        public void AddInstance(SpriteInstance newInstance)
        {
            data.nInstanceCount += 1;
            data.instances.Add(newInstance);
            data.nLastInstanceID += 1;
            newInstance.nID = data.nLastInstanceID;
        }

        /// <summary>
        /// Textures come through the content pipeline, but the wave and sound banks are opened from
        /// files under Content\Audio named after each sound's sID, using the shared
        /// WeltadexGlobals.audio engine.
        /// </summary>
        public void Load(ref ContentManager Content)
        {
            for (int i = 0; i < textures.Count; i++)
            {
                textures[i].texture = Content.Load<Texture2D>(textures[i].sAssetName);
                textures[i].bLoaded = true;
            }
            for (int i = 0; i < data.sounds.Count;i++)
            {
                data.sounds[i].spriteWaveBank = new WaveBank(WeltadexGlobals.audio, "Content\\Audio\\" + data.sounds[i].sID + ".xwb");
                data.sounds[i].spriteSoundBank = new SoundBank(WeltadexGlobals.audio, "Content\\Audio\\" + data.sounds[i].sID + ".xsb");
            }
            for (int i = 0; i < data.instances.Count; i++)
            {
                // Moves each instance to its sequence's start frame even for backward sequences;
                // an instance whose name matches no sequence keeps its current frame.
                if (data.instances[i].sSequence != string.Empty)
                {
                    for (int k = 0; k < data.sequences.Count; k++)
                    {
                        if (data.instances[i].sSequence == data.sequences[k].sID)
                        {
                            data.instances[i].nFrame = data.sequences[k].nStartFrame;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads neuron.dll, finds the type named after the sprite ID plus ".Brains" (ignoring case
        /// and throwing if it is absent) and creates it with its parameterless constructor. The
        /// Think overload is chosen by a single by-reference SpriteData parameter, which is what
        /// the trailing "&amp;" in the type name denotes. The argument array is built once and
        /// holds this sprite's data object, so every Update passes the same data.
        /// </summary>
        void ImplantBrain()
        {
            System.Reflection.Assembly SpriteAI;
            SpriteAI = System.Reflection.Assembly.LoadFrom("neuron.dll");
            string sClassName = data.sID + ".Brains";

            SpriteBrain = SpriteAI.GetType(sClassName, true, true);
            this.oBrain = System.Activator.CreateInstance(SpriteBrain);
            System.Type[] parameterTypes = new System.Type[1];
            parameterTypes[0] = System.Type.GetType("Weltadex.SpriteData&");
            this.ThinkMethInfo = SpriteBrain.GetMethod("Think", parameterTypes);
            this.Params = new object[1];
            this.Params[0] = data;
        }

        /// <summary>
        /// Stops at the first matching name and leaves nSequence unchanged when nothing matches.
        /// </summary>
        public void SetSequenceIndex(SpriteInstance instance, string sSequenceName)
        {
            for (int i = 0; i < data.sequences.Count; i++)
            {
                if (sSequenceName == data.sequences[i].sID)
                {
                    instance.nSequence = i;
                    break;
                }
            }
        }

        public void Update(GameTime gameTime)
        {
            // Assigned before Think runs so the brain sees this frame's time.
            data.gameTime = gameTime;
            if (data.bAI)
            {
                // With a brain the sound branch below never runs, so the brain is left to drive
                // any sounds.
                this.ThinkMethInfo.Invoke(this.oBrain, this.Params);
            }
            else
            {
                if (data.sounds.Count > 0)
                {
                    // Only the first sound is ever played here, and only once, because nFrame is
                    // set to -1 right after the cue starts.
                    if (data.sounds[0].nFrame != -1)
                    {
                        data.sounds[0].spriteSoundBank.PlayCue(data.sounds[0].sID);
                        data.sounds[0].nFrame = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Draws through WeltadexGlobals.spriteBatch, so that batch must already be between Begin
        /// and End. Each instance selects its texture by nTextureIndex and its source rectangle by
        /// nFrame, both of which must be valid indices.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            for (int i = 0; i < data.instances.Count; i++)
            {
                if (data.instances[i].bVisible == true)
                    WeltadexGlobals.spriteBatch.Draw(
                        textures[data.instances[i].nTextureIndex].texture,
                        data.instances[i].position,
                        data.srcRects[data.instances[i].nFrame],
                        data.instances[i].AlphaTint,
                        data.instances[i].fRadians,
                        data.instances[i].origin,
                        data.instances[i].scale,
                        data.instances[i].Effects,
                        data.instances[i].fSortDepth);
            }
        }

        public void RemoveAllInstances()
        {
            data.instances.Clear();
            data.nInstanceCount = 0;
        }

        /// <summary>
        /// Disposes the banks of every sound before clearing the list, so Load must run again
        /// before Update can play a cue.
        /// </summary>
        public void Unload()
        {
            for (int i = 0; i < data.sounds.Count; i++)
            {
                data.sounds[i].spriteSoundBank.Dispose();
                data.sounds[i].spriteWaveBank.Dispose();
            }
            data.sounds.Clear();
        }
    }
}
