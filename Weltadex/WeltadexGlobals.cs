/*
 * Defines the engine's shared enums, a flat message record, a static post office that queues
 * messages in named mailboxes, and a static store of global settings. A part registers a mailbox,
 * keeps the returned index, and later reads or clears that box. Any part can call SendMail with a
 * recipient name. "global" goes to the single GlobalMailBox, and other names go to the first
 * registered box whose sID matches. A message for an unknown name is dropped silently. Names are
 * lowercased wherever they are stored or searched for, so "Logo" and "logo" name the same box.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Weltadex
{
    //Enums
	public enum CommandType
    {
        showMenu = 2,
        playArea = 1, 
        playerIsActive = 4,
        playerIsPassive = 3
    }

    public enum AnimaStyles
    {
        group = 0,
        repeat = 1,
        pingpong = 2,
        playonce = 3,
        timed_repeat = 4,
        timed_pingpong = 5
    }

    public enum AnimaDirection
    {
        none = 0,
        forword = 1,
        reverse = 2
    }

    public enum MailerType
    {
        Global = 1,
        WeltadexEngine = 2,
        AudioEngine = 3,
        MenuSystem = 4,
        Inventory = 5,
        PlayArea = 6,
        Layer = 7,
        Sprite = 8,
        SpriteInstance = 9
    }

    public enum MessageType
    {
        Command = 1,
        Request = 2,
        Notification = 3
    }

    public enum CommandFunc
    {
        PlayArea = 1,
        ActivateMenu = 2,
        PlayerIsPassive = 3,
        PlayerIsActive = 4,
        ExitGame = 5
    }

    //Classes
    public class WeltadexMessage 		//A simple self contained message that gets passed around the Engine
    {
        public string sTo = "";
        public string sFrom = "";
        public int nMsgType;
        public int nFuncType;
        public string sParamA = "";
        public string sParamB = "";
        public int nParamA;
        public int nParamB;
        public float fParamA;
        public float fParamB;

        public WeltadexMessage()
        {
        }
    }

    public class WeltadexMailBox
    {
		public string sID;
		public List<WeltadexMessage> Messages = new List<WeltadexMessage>();
		
		public WeltadexMailBox(string sName)
		{
		    sID = sName;
        }

		public void EmptyBox()
		{
			Messages.Clear(); 
		}
    }

    public static class WeltadexPostOffice	//Basically a shared cache for messages. Used to passs messages between the various parts of the engine.
    {
		/// <summary>
		/// Kept apart from MailBoxes, so GetBoxNumber("global") returns -1 and this box is reached
		/// only through this field.
		/// </summary>
		public static WeltadexMailBox GlobalMailBox = new WeltadexMailBox("global");
		public static List<WeltadexMailBox> MailBoxes = new List<WeltadexMailBox>();

		/// <summary>
		/// Duplicate names are not checked. Lookups and deliveries go to the first box with that
		/// name.
		/// </summary>
		public static int RegisterMailbox(string sName)
		{
		    WeltadexMailBox box = new WeltadexMailBox(sName.ToLower());
		    MailBoxes.Add(box);

		    // The returned index stays valid only until an earlier box is removed. For example, if
		    // boxes 0, 1 and 2 exist and box 0 is removed, the old box 2 becomes index 1.
		    return (MailBoxes.Count - 1);
        }

		public static int GetBoxNumber(string sName)
		{
			sName = sName.ToLower();

			for (int i = 0; i < MailBoxes.Count; i++)
			{
				if (MailBoxes[i].sID == sName)
					return i;
			}

				
			return -1;
		}

		/// <summary>
		/// Compares against sFrom, which SendMail stores lowercased, so the sender is lowercased too.
		/// </summary>
		public static void RemoveGlobalMessages(string sSender)
		{
			List<int> Indexes = new List<int>();
			sSender = sSender.ToLower();

			for (int i = 0; i < GlobalMailBox.Messages.Count; i++)
			{
				if (GlobalMailBox.Messages[i].sFrom == sSender)
					Indexes.Add(i);
				
			}

			// Removes from the highest index first so earlier indexes stay correct. With matches
			// at 1 and 3, removing 1 first would shift the message at 3 down to 2, and RemoveAt(3)
			// would then hit the wrong message or go out of range.
			Indexes.Reverse();

			for (int i = 0; i < Indexes.Count; i++)
				GlobalMailBox.Messages.RemoveAt(Indexes[i]);

				
		}

		public static void SendMail(string sTo, string sFrom, int nMsgType, int nFunc, string sA, string sB = null, int nA = 0, int nB = 0, 
            float fA = 0, float fB = 0)
		{
			WeltadexMessage temp = new WeltadexMessage();

			temp.sFrom = sFrom.ToLower();
			temp.nMsgType = nMsgType;
			temp.nFuncType = nFunc;
			temp.sParamA = sA;
			temp.sParamB = sB;
			temp.nParamA = nA;
			temp.nParamB = nB;
			temp.fParamA = fA;
			temp.fParamB = fB;

			// Lowercased so that "Global" and "GLOBAL" also reach GlobalMailBox.
			sTo = sTo.ToLower();

			//Place message in correct mailbox
			if (sTo == "global")
			{
				GlobalMailBox.Messages.Add(temp);
				return;
			}

			for (int i = 0; i < MailBoxes.Count; i++)
			{
				if (MailBoxes[i].sID == sTo)
				{
					MailBoxes[i].Messages.Add(temp);
					return;
				}

			}


		}

		/// <summary>
		/// An index of -1 from GetBoxNumber, or any index past the end, makes List throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static void EmptyMailbox(int nBox)
		{
			MailBoxes[nBox].Messages.Clear();
		}

		public static void RemoveMailbox(string sName)
		{
			// Drops the departing part's pending global messages first. The name is lowercased
			// for the box search, as the boxes are stored.
			sName = sName.ToLower();
			RemoveGlobalMessages(sName);

			int nIndex = -1;
			for (int i = 0; i < MailBoxes.Count; i++)
			{
				if (MailBoxes[i].sID == sName)
				{
					nIndex = i;
					break;
				}
			}

			if (nIndex != -1)
				MailBoxes.RemoveAt(nIndex);
		}

    }

    public class AudioZone
    {
        public string sMusic = "";
        public List<string> sAreas = new List<string>();
    }

    public static class WeltadexGlobals
    {
        //Graphics Members
        public static GraphicsDeviceManager graphics;
        public static SpriteBatch spriteBatch;


        public static bool bFullscreen;
        public static bool bSwitchable;
        public static int nScreenWidth;
        public static int nScreenHeight;

        public static MouseState Mickey;

        //Audio members
        public static AudioEngine audio;
        public static Song currSoundtrack;
        public static float fMusicVolume = .30f;
        public static float fSoundVolume = .60f;
        /// <summary>
        /// Each zone pairs one music name with a list of area names. currAudioZone stays null until
        /// some code assigns a zone.
        /// </summary>
        public static List<AudioZone> AudioZones = new List<AudioZone>();
        public static AudioZone currAudioZone = null;

        //Mana file
        public static string sManaFile;
        public static string sGameName;
        public static string sGameCreationDate;
        public static int nManaMajorVersion;
        public static int nManaMinorVersion;
        public static int nPlayIndex;	//Index in PlayAreas of the area being played
        public static string sWebsite;
        public static string sSupportSite;
        public static string sHintSite;

        //Area player
        public static System.Collections.ArrayList PlayAreas = new System.Collections.ArrayList();

        //Errors
        public static bool bError = false;
        public static string sErrorMsg;

        //music
        public static Song soundtrack;

    }


}
