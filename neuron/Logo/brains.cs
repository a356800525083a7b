/*
 * Plays a logo intro in three timed phases: the logo and its reflection move into place, the
 * "biline" cue plays, and then both fade to black. Think advances nScenePhase when each phase
 * method reports that it has finished, and after the fade it mails "weltadex" a PlayArea command
 * with "splash". Each instance runs on its own frame-time accumulator, and the reflection alpha
 * worked out during the move is reused by the fade.
 */
using System;

namespace Logo
{
    public class Brains
    {
        private int nMailbox = -1;
        /// <summary>
        /// Starts at 252, a multiple of 4, so steps of 4 reach exactly 0 and the != 0 test ends the
        /// fade; a start value that is not a multiple of 4 would wrap the byte past 0.
        /// </summary>
        private byte nTintLevel = 252;
        /// <summary>
        /// Reflection alpha, set while the reflection moves and kept for the fade; it is 40 once
        /// the reflection has landed.
        /// </summary>
        private byte nReflectionAlpha;
        private int nScenePhase;

        private Microsoft.Xna.Framework.Audio.Cue BiLineCue;
        private bool bInitialized = false;

        public void Think(ref Weltadex.SpriteData data)
        {
            if (bInitialized == false)
            {
                nMailbox = Weltadex.WeltadexPostOffice.RegisterMailbox(data.sID);
                bInitialized = true;
            }
            switch (nScenePhase)
            {
                case (int)ScenePhase.MovingLogo:
                    // Once MoveLogo reports that the reflection has landed, the "biline" cue of
                    // the sound with ID "logo" starts, and the next phase waits for it to stop.
                    if (MoveLogo(ref data))
                    {
                        nScenePhase = (int)ScenePhase.PlayingSound;
                        for (Int32 n = 0; n < data.sounds.Count; n++)
                        {
                            if (data.sounds[n].sID == "logo")
                            {
                                BiLineCue = data.sounds[n].spriteSoundBank.GetCue("biline");
                                BiLineCue.Play();
                            }
                        }
                    }
                    break;
                case (int)ScenePhase.PlayingSound:
                    if (!BiLineCue.IsPlaying)
                    {
                        nScenePhase = (int)ScenePhase.FadeToBlack;
                    }
                    break;
                case (int)ScenePhase.FadeToBlack:
                    if (FadingLogo(ref data))
                    {
                        nScenePhase = (int)ScenePhase.Done;
                        // Done has no case, so Think does nothing further after this mail.
                        Weltadex.WeltadexPostOffice.SendMail("weltadex", data.sID, (int)Weltadex.MessageType.Command, (int)Weltadex.CommandFunc.PlayArea, "splash");
                    }
                    break;
            }
        }

        private bool MoveLogo(ref Weltadex.SpriteData data)
        {
            // Subtracted from the velocity.Y of each instance that ticks. Once the logo lands it
            // is zeroed for the rest of this call, so instances after the logo in the list get no
            // gravity change on that call.
            float fGravity = 0.873f;

            for (int n = 0; n < data.instances.Count; n++)
            {
                data.instances[n].fTotalElapsedTime += (float)
                    data.gameTime.ElapsedGameTime.TotalSeconds;
                if (data.instances[n].fTotalElapsedTime > data.fTimePerFrame)
                {

                    switch (data.instances[n].sID)
                    {
                        case "our_logo":
                            // The logo moves by velocity times elapsed seconds and is held at Y
                            // 220 once it passes that row.
                            if (data.instances[n].position.Y < 221)
                            {
                                data.instances[n].position += data.instances[n].velocity * 
                                    (float)data.gameTime.ElapsedGameTime.TotalSeconds;
                                if (data.instances[n].position.Y > 220)
                                {
                                    data.instances[n].position.Y = 220;
                                    fGravity = 0.0f;
                                }
                            }
                            break;
                        default:
                            // Every other instance moves against its velocity while Y > 304, and
                            // its alpha grows as Y falls: (685 - Y) * 0.1052. So Y 500 gives 19.5,
                            // cast to 19, and Y 305 gives about 40.
                            if (data.instances[n].position.Y > 304)
                            {
                                data.instances[n].position -= data.instances[n].velocity * 
                                    (float)data.gameTime.ElapsedGameTime.TotalSeconds;
                                Single fReflector = 685 - data.instances[n].position.Y;
                                nReflectionAlpha = (byte)(fReflector * 0.1052f);
                                // Reaching Y 305 ends the whole move phase at once, skipping the
                                // tint, the velocity update and any instances later in the list.
                                if (data.instances[n].position.Y < 305)
                                {
                                    data.instances[n].position.Y = 305;
                                    nReflectionAlpha = 40;
                                    return true;
                                }
                                data.instances[n].SetAlphaTint(255, 255, 255, nReflectionAlpha);
                            }
                            break;
                    }
                    data.instances[n].velocity.Y -= fGravity;
                    data.instances[n].fTotalElapsedTime -=
                        data.fTimePerFrame;
                }
            }
            return false;
        }

        /// <summary>
        /// Darkens the logo by 4 per tick from 252 and gives the reflection the same tint with its
        /// stored alpha. It returns true on the logo's first tick after the tint hits 0, which is
        /// tick 64.
        /// </summary>
        private bool FadingLogo(ref Weltadex.SpriteData data)
        {

            for (int n = 0; n < data.instances.Count; n++)
            {
                data.instances[n].fTotalElapsedTime += (float)
                    data.gameTime.ElapsedGameTime.TotalSeconds;
                if (data.instances[n].fTotalElapsedTime > data.fTimePerFrame)
                {

                    switch (data.instances[n].sID)
                    {
                        case "our_logo":
                            if (nTintLevel != 0)
                            {
                                nTintLevel -= 4;
                                data.instances[n].SetAlphaTint(nTintLevel, nTintLevel,
                                    nTintLevel, 255);
                            }
                            else
                            {
                                return true;
                            }
                            break;
                        case "reflection":
                            // The reflection takes the logo's current tint, so if it comes before
                            // the logo in the list it is one step behind.
                            data.instances[n].SetAlphaTint(nTintLevel, nTintLevel, 
                                nTintLevel, nReflectionAlpha);
                            break;                
                    }
                    data.instances[n].fTotalElapsedTime -=
                        data.fTimePerFrame;
                }
            }
            return false;
        }

    }
}
