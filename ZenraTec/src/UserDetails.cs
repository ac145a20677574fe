/*
 * Declares plain serializable data holders made of public fields, with no behaviour beyond
 * constructors that set starting values. UserDetails groups a user name with parallel device id,
 * description and read-only arrays, and GuiCommnResponse can carry an array of these. The types
 * share no state and need no call order; each instance is filled and read field by field.
 */
using System;

namespace ZenraTec
{   
    [Serializable]
    public class UserDetails // class
    {
        public string userName;
        /// <summary>
        /// Parallel to deviceDescription and readOnly, but nothing here keeps the three arrays the
        /// same length, so index i lines up across them only if whoever fills them keeps them
        /// aligned.
        /// </summary>
        public string[] deviceId;
        public string[] deviceDescription;
        public bool[] readOnly;
    } // This is a type. It brings all of the information about a user together.

    [Serializable]
    public class GuiCommnObject
    {
        public string FirstName;
        public string oldpassword;
        public string Password;
        public string NewPassword;    // new password
        public string UserPwd;
        public string DeviceIdDel;
        public string[] DeviceId;
        public string[] DeviceDescription;
        public string Answer1;
        public string Answer2;
        public string Answer3;
        public string NewUser;
        public string[] selectedUsers;
        public bool autorun;
        public bool readOnly;
        public bool _RTpw;
        public bool _Lgot;
        public bool _Rstpw;
        public bool systemUser;
    }

    [Serializable]
    public class GuiCommnResponse
    {
        public string[] DeviceId;
        public string[] Description;
        public string Administrator;
        public int ResponseID;
        public bool Response;
        public bool _isNewDevice;   // Tells us that device is new
        public int numberofdevices;
        public UserDetails[] userDetails;
        public bool systemUser;
        public bool autorun;
        public GuiCommnResponse()   
        {
            // Zero is already the default for an int field, so this only makes it explicit; the
            // array and string fields stay null until set.
            this.numberofdevices = 0;
        }       
    }

    [Serializable]
    public class UserLoginedData
    {
        public string UserName;
        public string Password;
        public string DeviceId;
        public string Description;
        public bool NewDevice;
        public bool Cancel;
        public bool BlankLists;
        public bool systemUser;
        
        public UserLoginedData()
        {
            // This only makes the false default explicit; the strings stay null until assigned.
            this.NewDevice = false;
        }
    }

    [Serializable]
    public class UserLoginData
    {
        public string DeviceId;
        public string Description;
        public bool reply;
        public bool replystatus;
        public int Evaluation;
        public bool NewDevice;
        public int count;
        public int _NumberOfattempts;
        public bool systemUser;
        public bool blanklist;
        
        public UserLoginData()
        {
            // Evaluation starts at 99 instead of 0, while the three bool assignments only repeat
            // their false default.
            this.Evaluation = 99;
            this.NewDevice = false;
            this.reply = false;
            this.replystatus = false;
        }    
    }
}
