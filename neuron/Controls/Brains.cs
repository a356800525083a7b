/*
 * Drives the four levers of a control panel sprite: two slider levers that set the music and sound
 * volume, and two pull levers, reset and inquire, that play animated sequences and post commands
 * to other sprites. Think runs once per update. On its first call it registers a mailbox, keeps
 * the needed sound banks and places each lever, and it then fades every instance up from black.
 * Each update it reads the mailbox, where "unlock_reset" reopens the reset lever, and passes each
 * lever to its control method by instance ID. The reset and inquire levers each step through a
 * phase machine held in nResetPhase and nInquirePhase, and finishing a reset reopens the inquire
 * lever.
 */
using System;
using Weltadex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace Controls
{
    public class Brains
    {
        /// <summary>
        /// Stays true until setup has run; it is cleared inside the instance loop, so setup repeats
        /// on each call while the sprite has no instances.
        /// </summary>
        bool bFirstTime = true;

        /// <summary>
        /// Mail is read before the levers run, so an "unlock_reset" that arrives this update lets
        /// the reset lever accept a click in the same update.
        /// </summary>
        public void Think(ref SpriteData data)
        {
            if (bFirstTime)
            {
                nMailbox = WeltadexPostOffice.RegisterMailbox(data.sID);

                // Keeps the sound bank of each known sound ID. An ID that matches no case is
                // skipped, and a later duplicate replaces the earlier bank.
                for (int i = 0; i < data.sounds.Count; i++)
                {
                    switch (data.sounds[i].sID)
                    {
                        case "inquire_down":
                            inquireDownSound = data.sounds[i].spriteSoundBank;
                            break;

                        case "inquire_click":
                            inquireClickSound = data.sounds[i].spriteSoundBank;
                            break;

                        case "reset_ball":
                            ballRollbackSound = data.sounds[i].spriteSoundBank;
                            break;

                        case "reset_up":
                            resetUpSound = data.sounds[i].spriteSoundBank;
                            break;

                        case "click":
                            clickSound = data.sounds[i].spriteSoundBank;
                            break;
                    }
                }

                for (int i = 0; i < data.instances.Count; i++)
                {
                    switch (data.instances[i].sID)
                    {
                        case "music_lever":
                            // Turns the stored volume, expected within 0 to 1, into a step from 0
                            // to 9. Convert.ToInt32 rounds to nearest with ties to even, so 0.5
                            // gives 4.5 and then 4. The volume is then snapped to that step's
                            // value, 0.44, so the global value matches a lever position.
                            nCurMusicLevel = Convert.ToInt32(WeltadexGlobals.fMusicVolume * 9);
                            WeltadexGlobals.fMusicVolume = fVolumeSteps[nCurMusicLevel];
                            // Music lever frames are 0 to 9, one per step, and its position comes
                            // from the same index of the music position tables.
                            data.instances[i].nFrame = nCurMusicLevel;
                            data.instances[i].position.X = nMusicX[nCurMusicLevel];
                            data.instances[i].position.Y = nMusicY[nCurMusicLevel];
                            break;

                        case "sound_lever":
                            nCurSoundLevel = Convert.ToInt32(WeltadexGlobals.fSoundVolume * 9);
                            WeltadexGlobals.fSoundVolume = fVolumeSteps[nCurSoundLevel];
                            // Sound lever frames are offset by 10, so step 3 shows frame 13.
                            data.instances[i].nFrame = nCurSoundLevel + 10;
                            data.instances[i].position.X = nSoundX[nCurSoundLevel];
                            data.instances[i].position.Y = nSoundY[nCurSoundLevel];
                            break;

                        case "reset_lever":
                            // Reset and inquire start on frames 29 and 39, at index 9 of their
                            // position tables; this is the same pose set again when a pull starts.
                            data.instances[i].nFrame = 29;
                            data.instances[i].position.X = nResetX[9];
                            data.instances[i].position.Y = nResetY[9];
                            break;

                        case "inquire_lever":
                            data.instances[i].nFrame = 39;
                            data.instances[i].position.X = nInquireX[9];
                            data.instances[i].position.Y = nInquireY[9];
                            break;
                    }

                    // Every instance starts opaque and fully black, so the fade below can raise
                    // them all to full colour.
                    data.instances[i].SetAlphaTint(0, 0, 0, 255);

                    bFirstTime = false;
                }
            }

            // The fade is paced by instance 0's accumulator. Each tick adds 4 to the shared
            // darkness level and tints every instance with it, so the level reaches 252 after 63
            // ticks, and the 64th tick clamps 256 to 255 and ends the fade.
            if (!bFadedOn)
            {
                data.instances[0].fTotalElapsedTime += (float)data.gameTime.ElapsedGameTime.TotalSeconds;
                if (data.instances[0].fTotalElapsedTime > data.fTimePerFrame)
                {
                    nDarknessLevel += 4;

                    if (nDarknessLevel > 255)
                    {
                        nDarknessLevel = 255;
                        bFadedOn = true;
                    }

                    byte bDarkness = (byte)nDarknessLevel;

                    for (int i = 0; i < data.instances.Count; i++)
                    {
                        data.instances[i].SetAlphaTint(bDarkness, bDarkness, bDarkness, 255);
                        // Every instance's accumulator, not only instance 0's, gives back one
                        // frame time on each fade tick.
                        data.instances[i].fTotalElapsedTime -= data.fTimePerFrame;
                    }
                }
            }

            // Only the first text parameter of each message is checked; any other message is
            // dropped when the mailbox is emptied below.
            for (int ii = 0; ii < WeltadexPostOffice.MailBoxes[nMailbox].Messages.Count; ii++)
            {
                WeltadexMessage aMessage = WeltadexPostOffice.MailBoxes[nMailbox].Messages[ii];

                if (aMessage.sParamA == "unlock_reset")
                {
                    // Reopens the reset lever, which starts locked and locks again after each
                    // completed reset.
                    nResetPhase = (int)ResetMode.none;
                }
            }
            
            // The mailbox is emptied after the loop, so each message is acted on in one update
            // only.
            WeltadexPostOffice.EmptyMailbox(nMailbox);

            // Each lever runs at most one control step per call, when its accumulator passes one
            // frame time; leftover time carries into the next call.
            for (int i = 0; i < data.instances.Count; i++)
            {
                data.instances[i].fTotalElapsedTime += (float)data.gameTime.ElapsedGameTime.TotalSeconds;
                if (data.instances[i].fTotalElapsedTime > data.fTimePerFrame)
                {
                    switch (data.instances[i].sID)
                    {
                        case "music_lever":
                            ControlMusicLever(ref data, i);
                            break;

                        case "sound_lever":
                            ControlSoundLever(ref data, i);
                            break;

                        case "reset_lever":
                            ControlResetLever(ref data, i);
                            break;

                        case "inquire_lever":
                            ControlInquireLever(ref data, i);
                            break;
                    }

                    data.instances[i].fTotalElapsedTime -= data.fTimePerFrame;
                }
            }
        }

        /// <summary>
        /// While the left button is held inside the music lever's box (X 21 to 124, Y 49 to 176),
        /// finds the step under the pointer and moves the lever one step toward it per tick. A drag
        /// far along the track therefore walks the lever there over several ticks, with a click on
        /// each step.
        /// </summary>
        private void ControlMusicLever(ref SpriteData data, int nIndex)
        {
            if (WeltadexGlobals.Mickey.X > 20 && WeltadexGlobals.Mickey.X < 125 &&
                WeltadexGlobals.Mickey.LeftButton == ButtonState.Pressed &&
                WeltadexGlobals.Mickey.Y > 48 && WeltadexGlobals.Mickey.Y < 177)
            {
                int nNewStep = 0;
                // The hot zone bounds fall from 176 to 63, so nNewStep ends as the highest index
                // whose bound is still greater than Y. For example, Y 100 is below the bounds for
                // zones 0 to 6 (102) but not zone 7 (89), which gives step 6; Y 60 gives 9 and Y
                // 170 gives 0.
                for (int i = 0; i < 10; i++)
                {
                    if (WeltadexGlobals.Mickey.Y < nTopLeverHotZones[i])
                    {
                        nNewStep = i;
                    }
                }

                if (nNewStep != nCurMusicLevel)
                {
                    if (nNewStep < nCurMusicLevel)
                    {
                        nCurMusicLevel--;
                    }

                    else
                    {
                        nCurMusicLevel++;
                    }

                    clickSound.PlayCue("click");

                    // The global volume, frame, position and MediaPlayer.Volume all follow the new
                    // step, so they stay in agreement.
                    WeltadexGlobals.fMusicVolume = fVolumeSteps[nCurMusicLevel];
                    data.instances[nIndex].nFrame = nCurMusicLevel;

                    data.instances[nIndex].position.X = nMusicX[nCurMusicLevel];
                    data.instances[nIndex].position.Y = nMusicY[nCurMusicLevel];

                    Microsoft.Xna.Framework.Media.MediaPlayer.Volume = WeltadexGlobals.fMusicVolume;
                }
            }
        }


        /// <summary>
        /// Works like the music lever, but for the box X 676 to 779, Y 49 to 176. It uses the same
        /// hot zones and volume steps, and the new volume goes to the audio engine's "Default"
        /// category rather than MediaPlayer.
        /// </summary>
        private void ControlSoundLever(ref SpriteData data, int nIndex)
        {
            if (WeltadexGlobals.Mickey.X > 675 && WeltadexGlobals.Mickey.X < 780 &&
                WeltadexGlobals.Mickey.LeftButton == ButtonState.Pressed &&
                WeltadexGlobals.Mickey.Y > 48 && WeltadexGlobals.Mickey.Y < 177)
            {
                int nNewStep = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (WeltadexGlobals.Mickey.Y < nTopLeverHotZones[i])
                    {
                        nNewStep = i;
                    }
                }

                if (nNewStep != nCurSoundLevel)
                {
                    if (nNewStep < nCurSoundLevel)
                    {
                        nCurSoundLevel--;
                    }

                    else
                    {
                        nCurSoundLevel++;
                    }

                    clickSound.PlayCue("click");

                    WeltadexGlobals.fSoundVolume = fVolumeSteps[nCurSoundLevel];

                    data.instances[nIndex].nFrame = nCurSoundLevel + 10;

                    data.instances[nIndex].position.X = nSoundX[nCurSoundLevel];
                    data.instances[nIndex].position.Y = nSoundY[nCurSoundLevel];

                    WeltadexGlobals.audio.GetCategory("Default").SetVolume(fVolumeSteps[nCurSoundLevel]);
                }
            }
        }


        /// <summary>
        /// Phase machine for the reset lever. In none it waits for a click, arming runs until the
        /// frame reaches the sequence start, and reseting runs to the sequence end and then locks
        /// the lever. No case handles locked, so input is ignored until "unlock_reset" arrives.
        /// </summary>
        private void ControlResetLever(ref SpriteData data, int nIndex)
        {
            switch (nResetPhase)
            {
                case (int)ResetMode.none:
                    // The box is X 21 to 124, Y 412 to 559. When a pull starts, the lever snaps to
                    // its rest pose at index 9.
                    if (WeltadexGlobals.Mickey.X > 20 && WeltadexGlobals.Mickey.X < 125 &&
                        WeltadexGlobals.Mickey.Y > 411 && WeltadexGlobals.Mickey.Y < 560 &&
                        WeltadexGlobals.Mickey.LeftButton == ButtonState.Pressed)
                    {
                        data.SetAnimaSeqTo("reset_arming", nIndex);
                        nResetPhase = (int)ResetMode.arming;
                        data.instances[nIndex].position.X = nResetX[9];
                        data.instances[nIndex].position.Y = nResetY[9];

                        ballRollbackSound.PlayCue("reset_ball");
                        
                        resetUpSound.PlayCue("reset_up");
                    }

                    break;

                case (int)ResetMode.arming:
                    data.instances[nIndex].Animate((float)data.gameTime.ElapsedGameTime.TotalSeconds);

                    // Maps the current frame to a position index counted back from the sequence's
                    // end frame: the end frame gives 9, and each earlier frame gives one less.
                    // With end frame 29, frame 25 gives 9 - 4 = 5. The index stays within 0 to 9
                    // only while the frame is within ten frames of the end.
                    int nVirtualFrame = data.instances[nIndex].nSeqEndFrame - data.instances[nIndex].nFrame;
                    nVirtualFrame = 9 - nVirtualFrame;

                    data.instances[nIndex].position.X = nResetX[nVirtualFrame];
                    data.instances[nIndex].position.Y = nResetY[nVirtualFrame];

                    if (data.instances[nIndex].nFrame == data.instances[nIndex].nSeqStartFrame)
                    {
                        data.SetAnimaSeqTo("reset_reseting", nIndex);
                        nResetPhase = (int)ResetMode.reseting;
                    }

                    break;

                case (int)ResetMode.reseting:
                    data.instances[nIndex].Animate((float)data.gameTime.ElapsedGameTime.TotalSeconds);

                    int ResetVirtualFrame = data.instances[nIndex].nSeqEndFrame - data.instances[nIndex].nFrame;
                    ResetVirtualFrame = 9 - ResetVirtualFrame;

                    data.instances[nIndex].position.X = nResetX[ResetVirtualFrame];
                    data.instances[nIndex].position.Y = nResetY[ResetVirtualFrame];

                    if (data.instances[nIndex].nFrame == data.instances[nIndex].nSeqStartFrame + 1)
                    {
                        WeltadexPostOffice.SendMail("eightball", data.sID, (int)MessageType.Command, 0, "appear", null);
                    }

                    // Finishing the reset locks this lever again, reopens the inquire lever by
                    // setting its phase to none, and tells "phrases" to disappear.
                    if (data.instances[nIndex].nFrame == data.instances[nIndex].nSeqEndFrame)
                    {
                        data.SetAnimaSeqTo("reset_done", nIndex);
                        nResetPhase = (int)ResetMode.locked;
                        nInquirePhase = (int)InquireMode.none;
                        WeltadexPostOffice.SendMail("phrases", data.sID, (int)MessageType.Command, 0, "disappear", null);
                    }
                    break;
            }
        }


        /// <summary>
        /// Phase machine for the inquire lever, which starts in none because nInquirePhase defaults
        /// to 0. A click arms it. Reaching the start frame of "inquire_arming" switches to
        /// "inquire_inquiring" and sends "carriage" a shake command, and reaching that sequence's
        /// end locks the lever until a finished reset sets the phase back to none.
        /// </summary>
        private void ControlInquireLever(ref SpriteData data, int nIndex)
        {
            switch (nInquirePhase)
            {
                case (int)InquireMode.none:
                    // The box is X 676 to 779, Y 412 to 559, the right-side counterpart of the
                    // reset lever's box.
                    if (WeltadexGlobals.Mickey.X > 675 && WeltadexGlobals.Mickey.X < 780 &&
                        WeltadexGlobals.Mickey.Y > 411 && WeltadexGlobals.Mickey.Y < 560 &&
                        WeltadexGlobals.Mickey.LeftButton == ButtonState.Pressed)
                    {
                        data.SetAnimaSeqTo("inquire_arming", nIndex);
                        nInquirePhase = (int)InquireMode.arming;
                        data.instances[nIndex].position.X = nInquireX[9];
                        data.instances[nIndex].position.Y = nInquireY[9];

                        inquireDownSound.PlayCue("inquire_down");
                    }

                    break;

                case (int)InquireMode.arming:
                    data.instances[nIndex].Animate((float)data.gameTime.ElapsedGameTime.TotalSeconds);

                    int nVirtualFrame = data.instances[nIndex].nSeqEndFrame - data.instances[nIndex].nFrame;
                    nVirtualFrame = 9 - nVirtualFrame;

                    data.instances[nIndex].position.X = nInquireX[nVirtualFrame];
                    data.instances[nIndex].position.Y = nInquireY[nVirtualFrame];

                    if (data.instances[nIndex].nFrame == data.instances[nIndex].nSeqStartFrame)
                    {
                        data.SetAnimaSeqTo("inquire_inquiring", nIndex);
                        nInquirePhase = (int)InquireMode.inquiring;

                        WeltadexPostOffice.SendMail("carriage", data.sID, (int)MessageType.Command, 0, "shake", null);
                    }

                    break;

                case (int)InquireMode.inquiring:
                    // A click cue plays on each tick where Animate returns true.
                    if (data.instances[nIndex].Animate((float)data.gameTime.ElapsedGameTime.TotalSeconds))
                    {
                        inquireClickSound.PlayCue("inquire_click");
                    }

                    // Uses the same end-relative index as the reset lever, here into the inquire
                    // position tables.
                    int nVirtualFrame2 = data.instances[nIndex].nSeqEndFrame - data.instances[nIndex].nFrame;
                    nVirtualFrame2 = 9 - nVirtualFrame2;

                    data.instances[nIndex].position.X = nInquireX[nVirtualFrame2];
                    data.instances[nIndex].position.Y = nInquireY[nVirtualFrame2];

                    if (data.instances[nIndex].nFrame == data.instances[nIndex].nSeqEndFrame)
                    {
                        data.SetAnimaSeqTo("inquire_done", nIndex);
                        nInquirePhase = (int)InquireMode.locked;
                    }
                    break;
            }
        }

        /// <summary>
        /// Music lever positions for steps 0 to 9. Y falls from 142 to 32, so higher steps sit
        /// higher on screen.
        /// </summary>
        int[] nMusicX = new int[] { 8, 18, 24, 32, 32, 42, 42, 42, 38, 32 };
        int[] nMusicY = new int[] { 142, 140, 130, 110, 100, 90, 80, 64, 48, 32 };

        /// <summary>
        /// Sound lever positions, on the right side, with the X offsets running the opposite way to
        /// the music table.
        /// </summary>
        int[] nSoundX = new int[] { 730, 720, 710, 704, 704, 694, 694, 694, 698, 704 };
        int[] nSoundY = new int[] { 142, 140, 130, 110, 100, 90, 80, 64, 48, 32 };

        /// <summary>
        /// Upper Y bound of each step's drag zone, falling by 12 or 13 pixels per step; the step
        /// search relies on the bounds descending.
        /// </summary>
        int[] nTopLeverHotZones = new int[] { 176, 164, 152, 140, 128, 115, 102, 89, 76, 63 };

        /// <summary>
        /// Volume for each step, from 0 to 1 in ninths rounded to two places; step 9 is full
        /// volume.
        /// </summary>
        float[] fVolumeSteps = new float[] { 0, 0.11f, 0.22f, 0.33f, 0.44f, 0.56f, 0.67f, 0.78f, 0.89f, 1.0f };

        /// <summary>
        /// Reset lever positions, indexed by the end-relative frame index; index 9 is the rest
        /// pose.
        /// </summary>
        int[] nResetX = new int[] { 32, 38, 42, 42, 42, 32, 32, 24, 18, 8 };
        int[] nResetY = new int[] { 500, 500, 500, 490, 470, 460, 440, 430, 416, 404 };

        /// <summary>
        /// Starts locked, so the reset lever ignores clicks until the first "unlock_reset" message.
        /// </summary>
        int nResetPhase = (int)ResetMode.locked;

        /// <summary>
        /// Inquire lever positions, the right-side counterpart of the reset table.
        /// </summary>
        int[] nInquireX = new int[] { 704, 698, 694, 694, 694, 704, 704, 710, 720, 730 };
        int[] nInquireY = new int[] { 500, 500, 500, 490, 470, 460, 440, 430, 416, 404 };

        /// <summary>
        /// Set once the fade from black reaches 255 and never cleared, so the fade runs only once.
        /// </summary>
        bool bFadedOn;

        int nDarknessLevel;

        /// <summary>
        /// Handle returned by RegisterMailbox, used to index MailBoxes and to empty the mailbox.
        /// </summary>
        int nMailbox;

        /// <summary>
        /// Current music step, 0 to 9, used to index fVolumeSteps and the music position tables.
        /// </summary>
        int nCurMusicLevel;

        int nCurSoundLevel;

        /// <summary>
        /// Defaults to 0, InquireMode.none, so the inquire lever accepts a click from the start.
        /// </summary>
        int nInquirePhase;

        /// <summary>
        /// Sound banks picked by sound ID at setup; each lever plays a named cue from its bank.
        /// </summary>
        SoundBank inquireDownSound;
        SoundBank inquireClickSound;
        SoundBank resetUpSound;
        SoundBank clickSound;
        SoundBank ballRollbackSound;
    }

    /// <summary>
    /// Inquire lever phases, stored as int in nInquirePhase and compared through casts.
    /// </summary>
    enum InquireMode
    {
        none = 0,
        locked = 1,
        arming = 2,
        inquiring = 3,
        nonfunctional = 4
    }

    /// <summary>
    /// Reset lever phases, stored as int in nResetPhase and compared through casts.
    /// </summary>
    enum ResetMode
    {
        none = 0,
        locked = 1,
        arming = 2,
        reseting = 3,
        nonfunctional = 4
    }
}
