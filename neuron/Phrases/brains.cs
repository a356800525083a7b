/*
 * Shows a phrase sprite that pops in and then pulses. After fading its first instance up from
 * black once, it waits for mail: "appear" restarts the phrase at scale 0 on a random frame and
 * plays the reveal cue, and "disappear" hides it. While appearing, the instance grows and fades in
 * together. When the fade ends it is set to full scale, starts pulsing, and mails "controls" an
 * "unlock_reset" command. Every timed step draws on the single frame-time accumulator of instance
 * 0.
 */
using System;
using Microsoft.Xna.Framework.Audio;

namespace Phrases
{
    public class Brains
    {

        private int nMailbox;
        private int nDarknessLevel;
        private int nPhrasePhase;
        private int nFadeStep;
        private float fScaleStep;
        private float fScale;
        private float fHorzPulseScale;
        private float fVertPulseScale;
        private float fPulseStep;
        private float fPulseMax;
        private float fPulseMin;
        /// <summary>
        /// nDarknessLevel counts past 255 to detect the end of a fade, and nDarkness is the byte
        /// form passed to the tint.
        /// </summary>
        private byte nDarkness;
        private bool bFadedOn;
        private bool bHorzExpanding;
        private bool bVertExpanding;

        private SoundBank revealSound;

        private bool bFirstTime = true;

        public void Think(ref Weltadex.SpriteData data)
        {
            if (bFirstTime)
            {
                nMailbox = Weltadex.WeltadexPostOffice.RegisterMailbox(data.sID);
                for (int m = 0; m < data.sounds.Count; m++)
                {
                    if (data.sounds[m].sID == "reveal")
                    {
                        revealSound = data.sounds[m].spriteSoundBank;
                    }
                }
                data.instances[0].SetAlphaTint(0, 0, 0, 255);
                bFirstTime = false;
                nPhrasePhase = (int)PhrasePhase.invisible;
                // The first fade uses steps of 4, taking 64 ticks; "appear" switches the step to 2
                // for a slower reveal.
                nFadeStep = 4;
                fScaleStep = 0.009f;
                // These bounds keep each pulsing scale axis between 0.9 and 1.1, moving 0.003 per
                // tick.
                fPulseMax = 1.1f;
                fPulseMin = 0.9f;
                fPulseStep = 0.003f;
            }
            // Mail is neither read nor emptied here until the first fade has finished.
            if (!bFadedOn)
            {
                if (FadeOn(ref data))
                {
                    bFadedOn = true;
                }
            }
            else
            {
                for (int m = 0; m < Weltadex.WeltadexPostOffice.MailBoxes[nMailbox].Messages.Count; m++)
                {
                    Weltadex.WeltadexMessage msg = Weltadex.WeltadexPostOffice.MailBoxes[nMailbox].Messages[m];
                    if (msg.sParamA == "appear")
                    {
                        data.instances[0].scale.X = 0.0f;
                        data.instances[0].scale.Y = 0.0f;
                        fScale = 0.0f;
                        Random rndFrame = new Random();
                        // Random.Next(0, 20) excludes 20, so one of frames 0 to 19 is picked.
                        data.instances[0].nFrame = rndFrame.Next(0, 20);
                        // Restarting at darkness 0 with step 2 makes the reveal fade take 128
                        // ticks: the level is 254 after 127 ticks, and then 256 is clamped.
                        nFadeStep = 2;
                        nDarknessLevel = 0;
                        nDarkness = (byte)nDarknessLevel;
                        data.instances[0].SetAlphaTint(nDarkness, 
                            nDarkness, nDarkness, 255);
                        data.instances[0].bVisible = true;
                        nPhrasePhase = (int)PhrasePhase.appearing;
                        revealSound.PlayCue("reveal");
                    }
                    // Disappear only hides the instance; the phase and the pulsing carry on.
                    if (msg.sParamA == "disappear")
                    {
                        data.instances[0].bVisible = false;
                    }
                }
                // Emptied after reading, so each message acts once. If both messages arrive in one
                // update, their order in the list decides whether the phrase ends up visible.
                Weltadex.WeltadexPostOffice.EmptyMailbox(nMailbox);

                switch (nPhrasePhase)
                {
                    case (int)PhrasePhase.appearing:
                        // Scale and fade share instance 0's accumulator, each adding elapsed time
                        // and spending a frame time on its own tick. Scale reaches 1 after 112
                        // steps of 0.009, before the 128 fade steps, and the end of the fade sets
                        // scale to 1 in any case.
                        ScaleUp(ref data);
                        if (FadeOn(ref data))
                        {
                            data.instances[0].scale.X = 1.0f;
                            data.instances[0].scale.Y = 1.0f;
                            // Horizontal starts expanding and vertical starts shrinking, both from
                            // 1.0, so the two axes swing in opposite directions.
                            fHorzPulseScale = 1.0f;
                            bHorzExpanding = true;
                            fVertPulseScale = 1.0f;
                            bVertExpanding = false;
                            nPhrasePhase = (int)PhrasePhase.visible;
                            Weltadex.WeltadexPostOffice.SendMail("controls", data.sID, (int)Weltadex.MessageType.Command, 0, "unlock_reset");

                        }
                        break;

                    case (int)PhrasePhase.visible:
                        PulseHorz(ref data);
                        PulseVert(ref data);
                        break;
                }

            }
        }

        /// <summary>
        /// Adds nFadeStep to the darkness level per tick and tints instance 0 with it. When the
        /// level passes 255 it sets a full white tint and returns true without spending the frame
        /// time.
        /// </summary>
        private bool FadeOn(ref Weltadex.SpriteData data)
        {
            data.instances[0].fTotalElapsedTime += (float)
            data.gameTime.ElapsedGameTime.TotalSeconds;
            if (data.instances[0].fTotalElapsedTime > data.fTimePerFrame)
            {
                nDarknessLevel += nFadeStep;
                if (nDarknessLevel > 255)
                {
                    nDarknessLevel = 255;
                    data.instances[0].SetAlphaTint(255, 
                        255, 255, 255);
                    return true;
                }
                nDarkness = (byte)nDarknessLevel;
                data.instances[0].SetAlphaTint(nDarkness, nDarkness, nDarkness, 255);

                data.instances[0].fTotalElapsedTime -=
                    data.fTimePerFrame;

            }
            return false;
        }

        /// <summary>
        /// Grows the uniform scale by fScaleStep per tick, clamped at 1.0: with 0.009 the scale is
        /// 0.999 after 111 ticks and is clamped to 1.0 on tick 112.
        /// </summary>
        private void ScaleUp(ref Weltadex.SpriteData data)
        {
            data.instances[0].fTotalElapsedTime += (float)
            data.gameTime.ElapsedGameTime.TotalSeconds;
            if (data.instances[0].fTotalElapsedTime > data.fTimePerFrame)
            {
                fScale += fScaleStep;
                if (fScale > 1.0f)
                {
                    fScale = 1.0f;
                }
                data.instances[0].scale.X = fScale;
                data.instances[0].scale.Y = fScale;
                data.instances[0].fTotalElapsedTime -=
                    data.fTimePerFrame;
            }
        }

        /// <summary>
        /// Bounces scale.X between fPulseMin and fPulseMax, clamping and reversing at each bound.
        /// Expanding from 1.0, it passes 1.1 on tick 34 and is held there, then falls 0.003 per
        /// tick toward 0.9.
        /// </summary>
        private void PulseHorz(ref Weltadex.SpriteData data)
        {
            data.instances[0].fTotalElapsedTime += (float)
            data.gameTime.ElapsedGameTime.TotalSeconds;
            if (data.instances[0].fTotalElapsedTime > data.fTimePerFrame)
            {
                if (bHorzExpanding)
                {

                    fHorzPulseScale += fPulseStep;
                    if (fHorzPulseScale > fPulseMax)
                    {
                        fHorzPulseScale = fPulseMax;
                        bHorzExpanding = false;
                    }

                }
                else
                {

                    fHorzPulseScale -= fPulseStep;
                    if (fHorzPulseScale < fPulseMin)
                    {
                        fHorzPulseScale = fPulseMin;
                        bHorzExpanding = true;
                    }
                }
                data.instances[0].scale.X = fHorzPulseScale;

                data.instances[0].fTotalElapsedTime -=
                    data.fTimePerFrame;
            }
        }

        /// <summary>
        /// Applies the same bounce to scale.Y with its own direction flag; the accumulator it reads
        /// has already had this update's time added by PulseHorz.
        /// </summary>
        private void PulseVert(ref Weltadex.SpriteData data)
        {
            data.instances[0].fTotalElapsedTime += (float)
            data.gameTime.ElapsedGameTime.TotalSeconds;
            if (data.instances[0].fTotalElapsedTime > data.fTimePerFrame)
            {
                if (bVertExpanding)
                {

                    fVertPulseScale += fPulseStep;
                    if (fVertPulseScale > fPulseMax)
                    {
                        fVertPulseScale = fPulseMax;
                        bVertExpanding = false;
                    }

                }
                else
                {

                    fVertPulseScale -= fPulseStep;
                    if (fVertPulseScale < fPulseMin)
                    {
                        fVertPulseScale = fPulseMin;
                        bVertExpanding = true;
                    }

                }
                data.instances[0].scale.Y = fVertPulseScale;

                data.instances[0].fTotalElapsedTime -=
                    data.fTimePerFrame;
            }
        }

    }
}
