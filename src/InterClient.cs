/*
 * Event-argument types that carry classroom, session, audio, screen and user-interface
 * notifications. Each class stores an event-type value plus whatever payload its chosen
 * constructor receives. Fields that constructor does not set keep their defaults of null, zero or
 * false. Most properties have setters, so a handler can rewrite the type or payload before passing
 * the object on. ClassroomItem is a read-only record of class, tutor and layout names, carried as
 * an array by UserInterfaceNotifyEventArgs.
 */
using System;

namespace StudentApplication
{
	/// <summary>
	/// Bundles a common event type with a classroom, session, user and an untyped data object, all
	/// supplied at construction and replaceable later through the setters.
	/// </summary>
	public class StateManagerCommonEventArgs : EventArgs
	{
		CommonEventType type;
		STM.Objects.IClassRoom classroom;
		STM.Objects.ISession session;
		STM.Objects.IUser user;
		object data;

		public StateManagerCommonEventArgs(CommonEventType typeParameter, STM.Objects.IClassRoom classroomParameter, STM.Objects.ISession sessionParameter, STM.Objects.IUser userParameter, object dataParameter)
		{
			type = typeParameter;
			classroom = classroomParameter;
			session = sessionParameter;
			user = userParameter;
			data = dataParameter;
		}

		public CommonEventType Event { get { return type; } set { type = value; } }
        public STM.Objects.IClassRoom Classroom { get { return classroom; } set { classroom = value; } }
        public STM.Objects.ISession Session { get { return session; } set { session = value; } }
        public STM.Objects.IUser User { get { return user; } set { user = value; } }
        public object Data { get { return data; } set { data = value; } }
	}

	/// <summary>
	/// Has two shapes: a device event with microphone and speaker numbers, or an error event with a
	/// code and message. Whichever constructor is used, the other pair stays at zero or null.
	/// </summary>
	public class UserInterfaceAudioEventArgs : EventArgs
	{
		private long error;
		private string errorstr;
		private int microphone;
		private AudioEventType type;
		private int speaker;

		public UserInterfaceAudioEventArgs(AudioEventType typeParameter, int microphoneParameter, int speakerParameter)
		{
			type = typeParameter;
			microphone = microphoneParameter;
			speaker = speakerParameter;
		}

		public UserInterfaceAudioEventArgs(AudioEventType typeParameter, long aError, string aErrorstr)
		{
			type = typeParameter;
			error = aError;
			errorstr = aErrorstr;
		}

		public AudioEventType Event { get { return type; } set { type = value; } }
		public int Microphone { get { return microphone; } set { microphone = value; } }
		public int Speaker { get { return speaker; } set { speaker = value; } }
		/// <summary>
		/// Error and ErrorStr have no setters, so only the error constructor can fill them.
		/// </summary>
		public long Error { get { return error; } }
		public string ErrorStr { get { return errorstr; } }
	}

	/// <summary>
	/// Carries either a user with a screen view or only a recording file name, and the members not
	/// given stay null.
	/// </summary>
	public class ScreenEventArgs : EventArgs
	{
		private ScreenEventType type;
		private STM.Objects.IUser user;
		private ScreenTransfer.ScreenView window;
		private String recordingFilename;

		public ScreenEventArgs(ScreenEventType typeParameter, STM.Objects.IUser userParameter, ScreenTransfer.ScreenView view)
		{
			type = typeParameter;
			user = userParameter;
			window = view;
		}

		public ScreenEventArgs(ScreenEventType typeParameter, string recordingFilename)
		{
			type = typeParameter;
			this.recordingFilename = recordingFilename;
		}

		public ScreenEventType Event { get { return type; } set { type = value; } }
        public STM.Objects.IUser User { get { return user; } set { user = value; } }
		public ScreenTransfer.ScreenView Window { get { return window; } set { window = value; } }
		public String RecordingFilename { get { return recordingFilename; } set { recordingFilename = value; } }
	}


	/// <summary>
	/// Holds an event type plus one payload whose kind the constructor overload picks: bool,
	/// string, ID-and-string pair, integer, file or classroom list. Readers must know from Event
	/// which property is meaningful, because the others read as defaults.
	/// </summary>
	public class UserInterfaceNotifyEventArgs : EventArgs
	{
		UserInterfaceEvent type;
		bool bData;
		string sData;
		int iData;
		string sDataID;
		ClassroomItem[] tutorItemList;
		System.IO.FileInfo fileinfo;

		public UserInterfaceNotifyEventArgs(UserInterfaceEvent typeParameter)
		{
			type = typeParameter;
		}

		public UserInterfaceNotifyEventArgs(UserInterfaceEvent typeParameter, bool bParameter)
		{
			type = typeParameter;
			bData = bParameter;
		}

		public UserInterfaceNotifyEventArgs(UserInterfaceEvent typeParameter, string sParameter)
		{
			type = typeParameter;
			sData = sParameter;
		}

		public UserInterfaceNotifyEventArgs(UserInterfaceEvent typeParameter, string sDataParamID, string sDataParam)
		{
			type = typeParameter;
			sDataID = sDataParamID;
			sData = sDataParam;
		}

		public UserInterfaceNotifyEventArgs(UserInterfaceEvent typeParameter, int iParameter)
		{
			type = typeParameter;
			iData = iParameter;
		}

		/// <summary>
		/// Stores the long in the same int field as the int overload, narrowed by an explicit cast,
		/// so Data returns an int either way.
		/// </summary>
		public UserInterfaceNotifyEventArgs(UserInterfaceEvent typeParameter, long iParameter)
		{
			type = typeParameter;
			iData = (int)iParameter;
		}

		public UserInterfaceNotifyEventArgs(UserInterfaceEvent typeParameter, System.IO.FileInfo fileParameter)
		{
			type = typeParameter;
			fileinfo = fileParameter;
		}

		public UserInterfaceNotifyEventArgs(UserInterfaceEvent typeParameter, ClassroomItem[] itemlist)
		{
			type = typeParameter;
			tutorItemList = itemlist;
		}

		public UserInterfaceEvent Event { get { return type; } set { type = value; } }
		public bool Truth { get { return bData; } set { bData = value; } }
		/// <summary>
		/// Line and PathAndFile read and write the same string field, so setting one changes the
		/// other.
		/// </summary>
		public string Line { get { return sData; } set { sData = value; } }
		public string DataID { get { return sDataID; } set { sDataID = value; } }
		public string PathAndFile { get { return sData; } set { sData = value; } }		
		public int Data { get { return iData; } set { iData = value; } }
		public System.IO.FileInfo FileData { get { return fileinfo; } set { fileinfo = value; } }		
		/// <summary>
		/// Only the ClassroomItem[] constructor sets this, and it stays null otherwise.
		/// </summary>
		public ClassroomItem[] TutorList { get { return tutorItemList; } }
	}

	/// <summary>
	/// Carries a user, an optional classroom and an untyped data object; the three-argument
	/// constructor leaves Classroom null.
	/// </summary>
	public class UserInterfaceMessageEventArgs : EventArgs
	{
		UserInterfaceEvent type;
		STM.Objects.IUser user;
        STM.Objects.IClassRoom classroom;
        object data;

		public UserInterfaceMessageEventArgs(UserInterfaceEvent typeParameter, STM.Objects.IUser userParameter, object dataParameter)
		{
			type = typeParameter;
			user = userParameter;
			data = dataParameter;
		}

		public UserInterfaceMessageEventArgs(UserInterfaceEvent typeParameter, STM.Objects.IUser userParameter, STM.Objects.IClassRoom classroomParameter, object dataParameter)
		{
			type = typeParameter;
			user = userParameter;
			classroom = classroomParameter;
			data = dataParameter;
		}

		public UserInterfaceEvent Event { get { return type; } set { type = value; } }
        public STM.Objects.IUser User { get { return user; } set { user = value; } }
		public STM.Objects.IClassRoom Classroom { get { return classroom; } set { classroom = value; } }
		public object Data { get { return data; } set { data = value; } }
	}

	/// <summary>
	/// Pairs a session with an optional string list; the two-argument constructor sets List to
	/// null.
	/// </summary>
	public class UserInterfaceSessionEventArgs : EventArgs
	{
		UserInterfaceEvent type;
        STM.Objects.ISession session;
        string[] list;

		public UserInterfaceSessionEventArgs(UserInterfaceEvent typeParameter, STM.Objects.ISession sessionParameter)
		{
			type = typeParameter;
			session = sessionParameter;
			list = null;
		}

		public UserInterfaceSessionEventArgs(UserInterfaceEvent typeParameter, STM.Objects.ISession sessionParameter, string[] listParameter)
		{
			type = typeParameter;
			session = sessionParameter;
			list = listParameter;
		}

		public UserInterfaceEvent Event { get { return type; } set { type = value; } }
        public STM.Objects.ISession Session { get { return session; } set { session = value; } }
		public string[] List { get { return list; } set { list = value; } }
	}

	/// <summary>
	/// Read-only triple of class, tutor and layout names; a null argument leaves the matching
	/// property null.
	/// </summary>
	public class ClassroomItem
	{
		string className;
		string tutorName;
		string layoutName;
         
		public ClassroomItem(string name, string tutorname, string layoutname)
		{
			if (name != null)
				className = name;
			if (tutorname != null)
				tutorName = tutorname;
			if (layoutname != null)
				layoutName = layoutname;
		}

		public string ClassName { get { return className; } }
		public string TutorName { get { return tutorName; } }
		public string LayoutName { get { return layoutName; } }
	}
}
