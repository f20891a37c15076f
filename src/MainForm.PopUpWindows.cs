/*
 * Adds to the main student form the code that reads and writes its persisted settings, builds the
 * "My files" folder, watches folders, and opens and closes its pop-up windows. Each read or write
 * goes through myDataReader and does nothing, or returns a default, when that reader is null.
 * Audio callbacks can arrive on other threads, so each one re-posts itself to the UI thread before
 * it touches controls or logs. Each pop-up window is held in a field (or, for personal data, in a
 * dictionary keyed by message type). Its Show method creates it, or reuses or replaces it, and its
 * Remove method disposes it and clears the field so the next Show starts fresh.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Management;
using System.Globalization;

using Logger;

using StudentApplication.Class;
using StudentApplication.Forms;
using CMCCommon;

namespace StudentApplication
{
	public partial class MainForm : StudentApplication.Forms.LockNotificationForm, Subtitle.PlayerInterface
	{

//***********************************************************
//***	 NESTED												    ***
//***********************************************************

	#region NESTED
        
		#endregion NESTED

//***********************************************************
//***		DOCKING FUNCTIONS							    ***
//***********************************************************

	#region DOCKING

		bool readAudioGraphState()
		{
			// Defaults to hidden when no data reader is available.
			bool show = false;
			if (myDataReader!=null)
			{
				// The stored value is turned into a string first, so whatever type the reader
				// returns goes through the same stringToBoolean conversion that readTopMost and
				// settingsWindowShow also use.
				show = stringToBoolean(Convert.ToString(myDataReader.Get(DataReader.ReaderDataType.AudioGraph,null)));
			}
			return(show);
		}		

		void writeAudioGraphState(bool show)
		{
			if (myDataReader!=null)
			{
				myDataReader.Set(DataReader.ReaderDataType.AudioGraph,show);
			}
		}		

		#region SERVER SPECIFIC & COMMON FUNCTIONS
		void writeServer(string serverName)
		{
			if (myDataReader!=null)
			{
				myDataReader.Set(DataReader.ReaderDataType.ServerName,serverName);
			}
		}

		/// <summary>
		/// Returns the stored application type, or null when there is no data reader.
		/// </summary>
		string readPostfix()
		{
			string postfix = null;
			if (myDataReader!=null)
			{
				// Convert.ToString turns a null stored value into an empty string, so the caller
				// can get "" rather than null here.
				postfix = Convert.ToString(myDataReader.Get(DataReader.ReaderDataType.AppType,null));
			}
			return(postfix);
		}
		#endregion

		#region MY FILES SPECIFIC FUNCTIONS
		/// <summary>
		/// Builds the "My files" path from the stored setting, or from the user's Documents folder
		/// when no setting is stored. It then adds the postfix suffix, tidies the separators and
		/// creates the folder if it is missing. loadFilesWatchers watches the path this returns.
		/// </summary>
		private String readMyFilesDirectorySetting()
		{
			String myFilesDirectory=null;
			Logger.LoggerClient.Log.LogInformation("Student_folders", new string[]{"Reading 'My files directory' from CU registry."});

			if (myDataReader!=null )
			{
				myFilesDirectory = Convert.ToString(myDataReader.Get(DataReader.ReaderDataType.MyFilesDirectory,null));
			}

			// An empty stored value is treated the same as a missing one and falls back to the
			// default path.
			if (myFilesDirectory == null || myFilesDirectory == "")
			{
				Logger.LoggerClient.Log.LogWarning("Student_folders", new string[]{"My files directory not found on registry, getting it from OS"});
				// The default path is the Personal (Documents) folder, then the UI slash, then the
				// brand family name, a space and the localized "myFilesName" text.
				myFilesDirectory=System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
				myFilesDirectory+=uiData.Slash;
				myFilesDirectory+=Brand.Brand.FamilyName;
				myFilesDirectory+=" ";
				myFilesDirectory+=rm.GetString("myFilesName");
				Logger.LoggerClient.Log.LogInformation("Student_folders", new string[]{"My files directory: " + myFilesDirectory});
			}
			else
			{
				Logger.LoggerClient.Log.LogInformation("Student_folders", new string[]{"My files directory read: " + myFilesDirectory});
			}

			// Appends "_" plus the postfix unless the path already ends with it, so calling this
			// again does not stack suffixes. For example, a path ending "Files" with postfix "P"
			// becomes "Files_P", and "Files_P" stays as it is.
			myFilesDirectory+=(uiData.Postfix!=null && myFilesDirectory!="" && !myFilesDirectory.EndsWith(uiData.Postfix))?("_"+uiData.Postfix):uiData.Empty;
			// Paths starting with a backslash are left as they are, so a network path such as
			// \\server\share keeps its leading double backslash. Other paths have every doubled
			// backslash collapsed, and the loop repeats until none are left, so "a\\\\b" ends as
			// "a\b".
			if (!myFilesDirectory.StartsWith("\\"))
			{
				while (myFilesDirectory.Contains("\\\\"))
				{
					myFilesDirectory = myFilesDirectory.Replace("\\\\", "\\");
				}
			}
			Logger.LoggerClient.Log.LogInformation("Student_folders", new string[]{"Final form of My files directory: " + myFilesDirectory});

			Logger.LoggerClient.Log.LogInformation("Student_folders", new string[]{"Creating my files directory"});
			// Directory.CreateDirectory throws if the path is invalid or cannot be created;
			// loadFilesWatchers catches and logs that failure.
			if (myFilesDirectory != null && myFilesDirectory != "" && !Directory.Exists(myFilesDirectory) )
			{
				Directory.CreateDirectory(myFilesDirectory);	
			}

			return(myFilesDirectory);
		}

		#endregion

		#region SESSION FILES SPECIFIC FUNCTIONS
		/// <summary>
		/// Returns the stored session folder, or null when there is no data reader; unlike
		/// readMyFilesDirectorySetting it applies no fallback and creates nothing.
		/// </summary>
		private String readSessionFilesDirectorySetting()
		{
			String sessionFilesDirectory=null;
			if (myDataReader!=null)
			{
				sessionFilesDirectory = Convert.ToString(myDataReader.Get(DataReader.ReaderDataType.SessionFilesDirectory,null));
			}
			return(sessionFilesDirectory);
		}		

		void writeSessionFilesDirectorySetting(String sessionFilesDirectory)
		{
			if (myDataReader!=null )
			{
				myDataReader.Set(DataReader.ReaderDataType.SessionFilesDirectory, sessionFilesDirectory);
			}
		}
		#endregion SESSION FILES SPECIFIC FUNCTIONS

		#region ALWAYS ON TOP
		void setTopMost(bool topMost)
		{
			TopMost = topMost;
		}		
		/// <summary>
		/// Applies the stored always-on-top flag to the form immediately, and raises the form only
		/// when the flag is on.
		/// </summary>
		void readTopMost()
		{
			bool topMost = false;
			if (myDataReader!=null)
			{
				topMost = stringToBoolean(Convert.ToString(myDataReader.Get(DataReader.ReaderDataType.AlwaysOnTop,null)));
			}
			setTopMost(topMost);
			if (topMost)
			{
				this.BringToFront();
			}
		}		
		void writeTopMost(bool topMost)
		{
			if (myDataReader!=null)
			{
				myDataReader.Set(DataReader.ReaderDataType.AlwaysOnTop, topMost);
			}
		}
		#endregion

		#region FILE ASSOCIATIONS

		/// <summary>
		/// Makes file associations
		/// </summary>
		void makeFileAssociations(bool forceAssociate)
		{
			// Nothing is associated unless the caller forces it.
			if (forceAssociate)
			{
				string extensions=GetLocalizedString("STUD_FILE_ASSOCIATIONS_DEFAULT","");

				// The extra extensions are added only when the module lacks the dimmaa support
				// feature; "*.dim;*.maa" is used when no localized list is found.
				if (!InThisModule(MainForm.moduleFeatureTypes.dimmaaSupport))
				{
					string extra=GetLocalizedString("STUD_FILE_ASSOCIATIONS_DIM_MAA", "*.dim;*.maa");
					extensions=extensions+";"+extra;
				}

				// The combined list is passed as a single semicolon-separated string.
				if (config!=null && extensions!=null && extensions.Length!=0)
				{
					config.FileAssociate(extensions,Brand.Brand.FileAssociateName); 
				}
			}
		}		

		#endregion

		#region FILE ASSOCIATE STARTUP

		/// <summary>
		/// Writes register
		/// </summary>
		void writeFileAssociate(bool fileAssociate)
		{
			if (myDataReader!=null)
			{
				myDataReader.Set(DataReader.ReaderDataType.StartupFileAssociate, fileAssociate);
			}
		}		

		#endregion

		void writeTutorSelection(bool tutorSelection)
		{
			if (myDataReader!=null)
			{
				myDataReader.Set(DataReader.ReaderDataType.TutorSelection, tutorSelection);
			}
		}		

		bool readTutorSelection()
		{
			bool tutorSelection = false;
			if (myDataReader!=null)
			{
				// Unlike the other boolean readers, this uses Convert.ToBoolean directly: a null
				// stored value gives false, and a string other than "True" or "False" throws
				// FormatException.
				tutorSelection = Convert.ToBoolean(myDataReader.Get(DataReader.ReaderDataType.TutorSelection,null));
			}
			return(tutorSelection);
		}	

	#endregion DOCKING

//***********************************************************
//***		Window state								    ***
//***********************************************************

	#region WINDOW STATE

		FormWindowState windowState
		{
			// Thin wrapper over the form's WindowState, used by the pop-up code to restore a
			// minimized form.
			get{ return (WindowState);}
			set{ WindowState = value;}
		}

	#endregion WINDOW STATE	

//***********************************************************
//***		User interface								    ***
//***********************************************************

	#region GUI 

		void updatePlayerTexts(playerControlType type)
		{
			// Picks the tooltip text set (normal, paused, disabled) by player control type; any
			// other type leaves the tooltips unchanged.
			switch (type)
			{
				case playerControlType.Speak:
					playerUI.SetTooltip(PlayerControl.ControlType.Speak,
						rm.GetString("tooltipSpeak"),
						rm.GetString("tooltipSpeakPause"),
						rm.GetString("tooltipSpeakDisabled"));
					break;

				case playerControlType.Record:
					playerUI.SetTooltip(PlayerControl.ControlType.Speak,
						rm.GetString("tooltipRecord"),
						rm.GetString("tooltipRecordPause"),
						rm.GetString("tooltipRecordDisabled"));
					break;
			}
		}		

	#endregion GUI

//***********************************************************
//***		Initializaton								    ***
//***********************************************************

	#region INITs

		void initializeVocab(String culture)
		{
			if (cApi!=null)
			{
				cApi.InitVocab(culture);
			}
		}

		void initializePlayer()
		{
			if (cApi!=null)
			{
				// The position update interval is the one defined for the play action.
				cApi.SetUpdatePositionInterval(getUpdatePositionInterval(playerActionType.play));
			}
		}

		/// <summary>
		/// Marks the chosen recording source button and then switches the mixer to it. The mapping
		/// is LineIn to RecordSource1, Microphone to RecordSource2 and StereoMix to RecordSource3.
		/// Any other device value is only logged.
		/// </summary>
		void mixerRecordingLineSelection(MixerControl.StudyAudioDevice device)
		{
			if (cApi == null)
			{
				return;
			}
			Logger.LoggerClient.Log.LogInformation("Student_main", new string[]{"Student: Changing mixer recording device -> " + device.ToString()});
			switch (device)
			{
				case MixerControl.StudyAudioDevice.Microphone:
					updateButton(PlayerControl.ControlType.RecordSource2, speakButtonUpdateType.Bitmaps);
					cApi.SelectRecordingSource(MixerControl.StudyAudioDevice.Microphone);
					break;
				case MixerControl.StudyAudioDevice.LineIn:
					updateButton(PlayerControl.ControlType.RecordSource1, speakButtonUpdateType.Bitmaps);
					cApi.SelectRecordingSource(MixerControl.StudyAudioDevice.LineIn);
					break;
				case MixerControl.StudyAudioDevice.StereoMix:
					updateButton(PlayerControl.ControlType.RecordSource3, speakButtonUpdateType.Bitmaps);
					cApi.SelectRecordingSource(MixerControl.StudyAudioDevice.StereoMix);
					break;
			}
		}		

		#endregion INITs

//***********************************************************
//***	 ASYNC-CALLBACK FUNCTIONS						***
//***********************************************************
		#region CALLBACK FUNCTIONS							***
		// MIXERS
		private void updateRecMicrophoneCallback(Object returnValue)
		{
			// When called from a worker thread, this posts itself back to the UI thread with
			// BeginInvoke and returns without waiting. The log line runs only on the UI thread.
			// The same pattern is used by each callback below.
			if (this.InvokeRequired == true) 
			{
				this.BeginInvoke(new UpdateRecMicrophoneCallback(updateRecMicrophoneCallback),new Object[]{returnValue});
			} 
			else
			{
				// The returned value must be a boxed int, or the cast throws.
				Logger.LoggerClient.Log.LogInformation("Student_main", new string[]{"Microphone volume " + ((int)returnValue).ToString()});
			}
		}
		private void updateRecLineInCallback(Object returnValue)
		{
			if (this.InvokeRequired == true) 
			{
				this.BeginInvoke(new UpdateRecLineInCallback(updateRecLineInCallback),new Object[]{returnValue});
			} 
			else
			{
				Logger.LoggerClient.Log.LogInformation("Student_main", new string[]{"LineIn volume " + ((int)returnValue).ToString()});
			}
		}
		private void updateRecStereoMixCallback(Object returnValue)
		{
			if (this.InvokeRequired == true) 
			{
				this.BeginInvoke(new UpdateRecStereoMixCallback(updateRecStereoMixCallback),new Object[]{returnValue});
			} 
			else
			{
				Logger.LoggerClient.Log.LogInformation("Student_main", new string[]{"StereoMix volume " + ((int)returnValue).ToString()});
			}
		}

		private void updateVolumeCallback(Object returnValue)
		{
			if (this.InvokeRequired == true) 
			{
				this.BeginInvoke(new UpdateVolumeCallback(updateVolumeCallback),new Object[]{returnValue});
			} 
			else
			{
				int value = (int)returnValue;
				Logger.LoggerClient.Log.LogInformation("Student_main", new string[] { "Master volume " + value.ToString() });
				// Converts the raw volume into a percentage scaled by 1000, dividing by the width
				// of the volume range. The long cast keeps value*100*1000 from overflowing int.
				// For example, with a range of 65535 a value of 32768 gives 3276800000/65535 =
				// 50000.
				volumebar1.SetProperty(VolumeBarProperty.VolumePercentage, ((long)value*100*1000)/(uiData.VolumeMax-uiData.VolumeMin));

				// Admin users also get the raw value forwarded to the admin settings playback
				// volume display.
				if (config.AdminUser)
				{
					adminSettingsPlaybackVolumeCallback(value);
				}
			}
		}

		private void updateBalanceCallback(Object returnValue)
		{	
			if (this.InvokeRequired== true) 
			{
				this.BeginInvoke(new UpdateBalanceCallback(updateBalanceCallback),new Object[]{returnValue});
			} 
			else
			{
				// Balance must arrive as a boxed Int64; a boxed int would make this unboxing
				// throw.
				long balance = (Int64)returnValue;
				playerUI.SetCommand(PlayerControl.CommandType.Balance, balance);
			}
		}

		private void updateSideToneCallback(Object returnValue)
		{
			if (this.InvokeRequired == true) 
			{
				this.BeginInvoke(new UpdateSideToneCallback(updateSideToneCallback),new Object[]{returnValue});
			} 
			else
			{
				bool masterSideTone = (bool)returnValue;
				volumebar1.SetCommand(VolumeBarProperty.ButtonSideTone, masterSideTone);
			}
		}

		private void updateVolumeMuteCallback(Object returnValue)
		{
			if (this.InvokeRequired == true) 
			{
				this.BeginInvoke(new UpdateMuteCallback(updateVolumeMuteCallback),new Object[]{returnValue});
			} 
			else
			{
				bool mute = (bool)returnValue;
				// The volume bar receives the inverse of the mute flag, so a muted device sets
				// MuteStatus to false.
				volumebar1.SetProperty(VolumeBarProperty.MuteStatus, !mute);
			}
		}
		#endregion CALLBACK FUNCTIONS						***



//***********************************************************
//***	 Taskbar Notify Icon functions					***
//***********************************************************
		#region NOTIFY ICON
		private void loadNotifyIcon()
		{
			// The icon file is expected in the application start folder.
			string path = uiData.ApplicationStartDirectory + "\\KiteStudent.ico";
			try
			{
				// The same file is used for both the tray icon and the form icon.
				notifyIcon1.Icon = new Icon(path);
				Icon = new Icon(path);
			}
			catch (Exception e)
			{
				// A missing icon file is only logged, so the form keeps running without it; any
				// other failure is rethrown to the caller.
				if (e is FileNotFoundException)
				{
					Logger.LoggerClient.Log.LogError(logIdPrefix+"_error", new string[]{"loadNotifyIcon"+ e.ToString()});
				} else 
				{
					throw;
				}
			}
		}

		private void loadNotifyIconText()
		{
			updateProductNameIn(MainForm.PNProperty.NotifyIconText);
		} 

		
        #endregion NOTIFY ICON
	
//***********************************************************
//***	 File System watcher routines	***
//***********************************************************
		#region FILE SYSTEM WATCHER

		private void loadFilesWatchers()
		{
			// Kept outside the try block so the catch can report which path failed.
			string path = null;
			
			try
			{
				myFilesWatcher = new FileSystemWatcher();
				// This also creates the My files folder if needed, so the watcher path exists
				// before it is assigned.
				path = readMyFilesDirectorySetting();
				myFilesWatcher.Path = path;
				myFilesWatcher.NotifyFilter = NotifyFilters.FileName | 
					NotifyFilters.DirectoryName |
					NotifyFilters.LastWrite |
					NotifyFilters.LastAccess;
				myFilesWatcher.Filter = "*.*";

				// Only creation and deletion raise the handler. The LastWrite and LastAccess
				// filters have no Changed subscriber in this method.
				myFilesWatcher.Created += new System.IO.FileSystemEventHandler(myFilesWatcher_Handler);
				myFilesWatcher.Deleted += new System.IO.FileSystemEventHandler(myFilesWatcher_Handler);

				// The My files watcher starts raising events at once.
				myFilesWatcher.EnableRaisingEvents = true;
			}
			catch
			{
				Logger.LoggerClient.Log.LogError(logIdPrefix+"_error", new string[]{"Error creating  \"My Files\" watcher to directory: \""+path+"\""});
			}

			try
			{
				sessionFilesWatcher = new FileSystemWatcher();
				// If the session folder does not exist yet, the watcher is created without a path
				// or handlers and stays inert.
				if (Directory.Exists(uiData.SessionFolder) )
				{
					sessionFilesWatcher.Path = uiData.SessionFolder;
					sessionFilesWatcher.NotifyFilter = NotifyFilters.FileName |
						NotifyFilters.DirectoryName |
						NotifyFilters.LastWrite |
						NotifyFilters.LastAccess;
					sessionFilesWatcher.Filter = "*.*";

					sessionFilesWatcher.Created += new System.IO.FileSystemEventHandler(sessionFilesWatcher_Handler);
					sessionFilesWatcher.Deleted += new System.IO.FileSystemEventHandler(sessionFilesWatcher_Handler);

					// The session watcher is left with event raising switched off here.
					sessionFilesWatcher.EnableRaisingEvents = false;
				}
			}
			catch
			{
				if (uiData.SessionFolder == null)
				{
					Logger.LoggerClient.Log.LogError(logIdPrefix+"_error", new string[]{"Session files firectory is not yet set?"});
				}
				else
				{
					Logger.LoggerClient.Log.LogError(logIdPrefix+"_error", new string[]{"Error creating  \"Session files\" watcher to directory: \""+path+"\""});
				}
			}
		}

		/// <summary>
		/// Switches event raising off before disposing each watcher, then clears the fields so
		/// loadFilesWatchers can create new ones later.
		/// </summary>
		private void unLoadFilesWatchers()
		{
			if (myFilesWatcher!=null)
			{
				myFilesWatcher.EnableRaisingEvents = false;
				myFilesWatcher.Dispose();
				myFilesWatcher = null;
			}

			if (sessionFilesWatcher!=null)
			{
				sessionFilesWatcher.EnableRaisingEvents = false;
				sessionFilesWatcher.Dispose();
				sessionFilesWatcher = null;
			}

		}
		
		#endregion FILE SYSTEM WATCHER


//***********************************************************
//***	 Popup windows		
//***********************************************************  

		#region MESSAGE

		private void messageWindowToTutorShow(string replyToMessage = null)
		{
			// Restores a minimized main form first so the message window opens next to a visible
			// owner.
			if (WindowState == FormWindowState.Minimized)
			{
				windowState = FormWindowState.Normal;
			}

			// Any existing send-message window is disposed first, so at most one exists at a time.
			messageWindowToTutorRemove();
			frmStudentMessage = new MessageWindowControl(ref styleGuide, ref bmpLibrary, MessageWindowType.SendMessage, this.Location.X, this.Location.Y);
			frmStudentMessage.Owner = this;
			if (replyToMessage != null)
			{
				// A reply quotes the earlier message and leaves a blank line for the answer, so
				// "Hi" becomes ">> Hi\n\n".
				replyToMessage = ">> " + replyToMessage + "\n\n";
				frmStudentMessage.SetControlText(MessageWindowControlType.MessageText, replyToMessage);
			}
			// Texts are loaded after the window exists, because loadPopUpWindowTexts works on the
			// window held in the field.
			loadPopUpWindowTexts(PopUpWindowTypes.MessgeToTutor);
            setStatusConnectedDisconnected();
			frmStudentMessage.Closed += new System.EventHandler(MessageWindowControl_Closed);
			frmStudentMessage.EventButton += new MessageWindowEventHandler(MessageWindowControl_EventButton);
            frmStudentMessage.AutoScaleMode = this.AutoScaleMode;
			frmStudentMessage.Location = new Point(this.Location.X, this.Location.Y);
            frmStudentMessage.Show();
		}

		private void messageWindowToTutorRemove()
		{
			if (frmStudentMessage != null)
			{
				frmStudentMessage.Dispose();
				frmStudentMessage = null;
			}
		}

		#endregion

		#region Screen Transfer Popup



		/// <summary>
		/// Creates the screen transfer window on the UI thread and returns its picture box. It
		/// returns null if a window already exists. Callers on other threads are marshalled with a
		/// blocking Invoke, so they get the result directly.
		/// </summary>
		private ScreenTransfer.ScreenView screenTransferScreenCreate()
		{ 	
			if (this.InvokeRequired) 
			{	
				return (ScreenTransfer.ScreenView)this.Invoke(new delegateScreenTransferScreenCreate(screenTransferScreenCreate));
			}
			
			if (screenTransferWin == null)
			{
        
				screenTransferWin = new ScreenTransferWindow();
				if (screenTransferWin == null)
				{
					errorFound(ErrorType.ScreenTransferWindowCreate, null);
					return null;
				}
				screenTransferWin.AutoScaleMode = AutoScaleMode;

				// In full-screen mode the window is maximized, has no title or taskbar entry, and
				// Metro is disabled through cApi.
				if (uiData.ScreenFullScreen)
				{
					screenTransferWin.WindowState = FormWindowState.Maximized;
					screenTransferWin.Text = "";
					screenTransferWin.ShowInTaskbar = false;
					cApi.DisableMetro();
				}
				else
				{
					screenTransferWin.WindowState = FormWindowState.Normal;
					screenTransferWin.Text = rm.GetString("screenTransferTitle");
					screenTransferWin.ShowInTaskbar = true;

					screenTransferWin.SetPictureBoxDocking(true);

					Rectangle desktopRect = Screen.GetBounds(this);
					float aspectRatio = (float)desktopRect.Width / desktopRect.Height;
					Logger.LoggerClient.Log.LogInformation("Student_main", new string[]{"screenTransferScreenCreate: aspectRatio = " + aspectRatio.ToString()});

					// A stored width of 0 means no size has been saved yet, so one is computed
					// from the screen. For a 1920x1080 screen the aspect ratio is 1.777, so the
					// width is 1080 and the height is (int)(1080/1.777) = 607. For a 1080x1920
					// screen the aspect ratio is 0.5625, so the width is 1080 and the height is
					// (int)(1080*0.5625) = 607.
					if (uiData.ScreenWidth == 0)
					{

						if (aspectRatio >= 1)
						{
							screenTransferWin.Width = desktopRect.Height;
							screenTransferWin.Height = (int)(screenTransferWin.Width / aspectRatio);
							Logger.LoggerClient.Log.LogInformation("Student_main", new string[]{"screenTransferScreenCreate: Width = " + screenTransferWin.Width.ToString()});
							Logger.LoggerClient.Log.LogInformation("Student_main", new string[]{"screenTransferScreenCreate: Height = " + screenTransferWin.Height.ToString()});
						}
						else
						{
							screenTransferWin.Width = desktopRect.Width;
							screenTransferWin.Height = (int)(screenTransferWin.Width * aspectRatio);
							Logger.LoggerClient.Log.LogInformation("Student_main", new string[]{"screenTransferScreenCreate: Width = " + screenTransferWin.Width.ToString()});
							Logger.LoggerClient.Log.LogInformation("Student_main", new string[]{"screenTransferScreenCreate: Height = " + screenTransferWin.Height.ToString()});
						}
						// The computed size is stored so later windows reuse it instead of
						// recomputing it.
						uiData.ScreenWidth = screenTransferWin.Width;
						uiData.ScreenHeight = screenTransferWin.Height;
					}
					else
					{
						screenTransferWin.Width = uiData.ScreenWidth;
						screenTransferWin.Height = uiData.ScreenHeight;
					}
					// The stored position is applied whether the size was computed or reused.
					screenTransferWin.Top = uiData.ScreenTop;
					screenTransferWin.Left = uiData.ScreenLeft;
				}

				screenTransferWin.TopMost = uiData.ScreenStayOnTop;
				
				// Collect picturebox handle to global var
				m_iScreenTransferWindowHandle = screenTransferWin.GetPictureBoxHandle().Handle.ToInt32();

				// Invoke is called from the UI thread here, so the window is shown before the
				// picture box is returned.
				this.Invoke(new ShowScreenTransferWindowCallback(ShowScreenTransferWindow));

				return screenTransferWin.GetPictureBoxHandle();
			}
			return null;
		}

		/// <summary>
		/// Does the actual Set Visible from ScreenTransferWindow
		/// </summary>
		private void screenTransferScreenShow()
		{
			// With no window, this reports a ScreenTransferWindowShow error instead of throwing.
			if (screenTransferWin != null)
			{
				try
				{
					screenTransferWin.Show();
				}
				catch
				{
					Logger.LoggerClient.Log.LogError(logIdPrefix+"_error", new string[]{"screenTransferScreenShow Show."});
					// The show failure is logged and then rethrown to the caller.
					throw;
				}
			}
			else
			{
				errorFound(ErrorType.ScreenTransferWindowShow, null);
			}
		}

		/// <summary>
		/// Stops drawing and tears down the screen transfer window, saving its position and size
		/// first. An already disposed window is left alone. All exceptions are logged and
		/// swallowed.
		/// </summary>
		private void screenTransferScreenRemove()
		{
			try
			{
				if (screenTransferWin != null)
				{
					if (screenTransferWin.IsDisposed)
					{
						return;
					}
					// Calls from another thread re-enter this method on the UI thread through a
					// blocking Invoke.
					if (screenTransferWin.InvokeRequired)
					{
						Logger.LoggerClient.Log.LogInformation("Student_main", new string[]{"screenTransferScreenRemove() INVOKE Removing screenwin"});
						this.Invoke(new RemoveScreenTransferWindowCallback(screenTransferScreenRemove));
						return;
					}

					Logger.LoggerClient.Log.LogInformation("Student_main", new string[]{"screenTransferScreenRemove() Telling ScreenTransfer to stop drawing"});
					// Drawing is stopped before the picture box is destroyed.
					screenTransferWin.StopDrawing();

					Logger.LoggerClient.Log.LogInformation("Student_main", new string[]{"screenTransferScreenRemove() Removing screenwin"});
					// Geometry is saved only in the Normal state, so a maximized or minimized
					// window does not overwrite the stored size and position that
					// screenTransferScreenCreate reuses.
					if (screenTransferWin.WindowState == FormWindowState.Normal)
					{
						uiData.ScreenLeft = screenTransferWin.Left;
						uiData.ScreenTop = screenTransferWin.Top;
						uiData.ScreenWidth = screenTransferWin.Width;
						uiData.ScreenHeight = screenTransferWin.Height;
					}

					screenTransferWin.Hide();
					Logger.LoggerClient.Log.LogInformation("Student_main", new string[]{"screenTransferScreenRemove() Destroying picturebox"});
					// The picture box is destroyed before the window itself is disposed.
					screenTransferWin.DestroyPicturebox();
					screenTransferWin.Dispose();
					screenTransferWin = null;

					GC.Collect();

					Logger.LoggerClient.Log.LogInformation("Student_main", new string[]{"screenTransferScreenRemove() Screenwin removed"});
				}
			}
			catch (Exception e)
			{
				Logger.LoggerClient.Log.LogError("Student_main", new string[]{"screenTransferScreenRemove() Exception occured: "+e.ToString()});
			}
		}


		#endregion

		#region ABOUT
		private bool IsIvonaVoicePresent()
		{
			return IsVoicePresent(VoiceVType.Ivona);
		}


		private bool IsNuanceVoicePresent()
		{
			return IsVoicePresent(VoiceVType.Nuance);
		}

		/// <summary>
		/// Scans every subkey of the brand's Voices\Setup registry key under the local machine hive
		/// and returns true at the first subkey whose "vtype" matches the requested type. It
		/// returns false if the key is missing or has no subkeys.
		/// </summary>
		private bool IsVoicePresent(VoiceVType vtype)
		{
			Microsoft.Win32.RegistryKey setup = Microsoft.Win32.Registry.LocalMachine.OpenSubKey((String)CMCCommon.CMCCommonDefs.GetBrandRegistryRoot() + @"\Voices\Setup", false);
			if (setup == null)
				return false;

			string[] setupKeyNames = setup.GetSubKeyNames();
			setup.Close();
			if (setupKeyNames.Length == 0)
				return false;

			foreach(string setupKeyName in setupKeyNames)
			{
				Microsoft.Win32.RegistryKey setupKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey((String)CMCCommon.CMCCommonDefs.GetBrandRegistryRoot() + @"\Voices\Setup\" + setupKeyName, false);
				if (setupKey != null)
				{
					// A subkey without a "vtype" value counts as MaybeIvona.
					int voiceType = Convert.ToInt32(setupKey.GetValue("vtype", (int)VoiceVType.MaybeIvona));
					setupKey.Close();
					// MaybeIvona is accepted as a match when Ivona is requested, so a subkey with
					// no type recorded still counts as an Ivona voice.
					if (vtype == VoiceVType.Ivona && voiceType == (int)VoiceVType.MaybeIvona)
						return true;
					if ((int)vtype == voiceType)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Builds the about window only if none is open, so repeated calls keep the existing
		/// window.
		/// </summary>
		private void aboutWindowShow()
		{
			if (aboutWindowControl == null)
			{
				aboutWindowControl = new AboutWindowControl(ref styleGuide, ref bmpLibrary);
				aboutWindowControl.SetPropertyImage(AboutWindowControlType.LogoImage,
					bmpLibrary.GetImage(BitmapBmpLibraryControl.BitmapLibrary.StartupLogo));
				// The voice vendor logos are added only when the registry lists a voice of that
				// type.
				if (IsIvonaVoicePresent())
				{
                    aboutWindowControl.SetPropertyImage(AboutWindowControlType.IvonaLogo, myBrand.GetObject(BitmapsStudy.BrandPropertyType.IVONA_LOGO));
				}
				if (IsNuanceVoicePresent())
				{
					aboutWindowControl.SetPropertyImage(AboutWindowControlType.NuanceLogo, myBrand.GetObject(BitmapsStudy.BrandPropertyType.NUANCE_LOGO));
				}

				aboutWindowControl.SetPropertyText(AboutWindowControlType.AboutText, rm.GetString("aboutWinText"));
				aboutWindowControl.SetPropertyText(AboutWindowControlType.ButtonOk, rm.GetString("aboutOkText"));
				aboutWindowControl.SetPropertyText(AboutWindowControlType.TitleText, config.GetPropertyString(RegistryReader.ConfigEntry.Title));
				updateProductNameIn(PNProperty.AboutDialogProgramNameText);
				updateModuleNameIn(MNProperty.AboutDialogModuleNames);
				aboutWindowControl.SetPropertyText(AboutWindowControlType.CopyrightText, config.GetPropertyString(RegistryReader.ConfigEntry.Copyright));
				aboutWindowControl.SetPropertyText(AboutWindowControlType.TrademarkText, config.GetPropertyString(RegistryReader.ConfigEntry.Trademark));
				aboutWindowControl.SetPropertyText(AboutWindowControlType.LicenseText, aboutLicenseText);

				aboutWindowControl.Closed += new System.EventHandler(aboutWindowControl_Closed);
                aboutWindowControl.AutoScaleMode = AutoScaleMode;

				// Centers the dialog horizontally over the main form, clamped to 0 and to the
				// primary screen's working width minus the dialog width. For a form at X=100 with
				// width 400 and a dialog 600 wide, 100 + (400-600)/2 = 0.
				int widthRequested = this.Location.X + (this.Size.Width - aboutWindowControl.Size.Width)/2;
				int screenWidth = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - aboutWindowControl.Size.Width;
				if (widthRequested < 0)
					widthRequested = 0;
				if (widthRequested > screenWidth)
					widthRequested = screenWidth;

                aboutWindowControl.Show();
				// The location is assigned after Show; the vertical position matches the top of
				// the main form.
				aboutWindowControl.Location = new Point(widthRequested, this.Location.Y);
			}
		}

		private void aboutWindowRemove()
		{
			if (aboutWindowControl != null)
			{
				aboutWindowControl.Dispose();
				aboutWindowControl = null;
			}
		}
		#endregion

		#region MESSAGE FROM TUTOR
		
		/// <summary>
		/// Shows the tutor's message window and appends uiData.TutorMessage to it. The window is
		/// created only if none is open, so later messages are added to the same window. Calls from
		/// other threads are posted to the UI thread without waiting.
		/// </summary>
		private void tutorMessageWindowShow()
		{
			if(this.InvokeRequired) 
			{
				BeginInvoke(new frmTutorMessageShowHandler(tutorMessageWindowShow));
				return;
			}

			// A hidden main form is made visible first, then restored if it is minimized.
			if (!this.Visible)
				toggleHidden(false, true);

			if (windowState == FormWindowState.Minimized)
			{
				windowState = FormWindowState.Normal;
			}

			if (frmTutorMessage == null)
			{
				frmTutorMessage = new MessageWindowControl(ref styleGuide, ref bmpLibrary, MessageWindowType.ReceiveMessage, this.Location.X + this.Size.Width, this.Location.Y);
				frmTutorMessage.Owner = this;
				loadPopUpWindowTexts(PopUpWindowTypes.MessgeFromTutor);
				frmTutorMessage.Closed += new System.EventHandler(frmTutorMessage_Closed);
				frmTutorMessage.EventButton += new MessageWindowEventHandler(frmTutorMessage_EventButton);
                frmTutorMessage.AutoScaleMode = AutoScaleMode;

				frmTutorMessage.Location = new Point(this.Location.X + 30, this.Location.Y + 30);
				frmTutorMessage.Show(); 
			}
						
			frmTutorMessage.AddMessage(uiData.TutorMessage);
			
			// After each message the window is flashed three times and the console beeps.
			flashWindow(frmTutorMessage.Handle, 3);
			Console.Beep();
		}

		private void tutorMessageWindowRemove()
		{
			if (frmTutorMessage != null)
			{
				frmTutorMessage.Dispose();
				frmTutorMessage = null;
			}
		}

		#endregion

		#region PERSONALDATA

		/// <summary>
		/// Keeps at most one personal data window per message type. The window for this message's
		/// type is disposed and replaced with a new one built from the message. The int value of
		/// the message type is the dictionary key.
		/// </summary>
		private void personaldataWindowShow(GUIMessages.Message message)
		{
			if(this.InvokeRequired) 
			{
				BeginInvoke(new Action<GUIMessages.Message>(personaldataWindowShow), new Object[] { message });
				return;
			}
			if (WindowState == FormWindowState.Minimized)
			{
				windowState = FormWindowState.Normal;
			}

			// Runs synchronously here because this method is already on the UI thread, so the
			// ContainsKey check below sees the entry removed.
			personaldataWindowRemove(message);
			if (!frmPersonaldataList.ContainsKey((int)message.Type))
			{
				PersonalDataWindow frmPersonaldata = new PersonalDataWindow(styleGuide, bmpLibrary, message);
				frmPersonaldata.Owner = this;
				frmPersonaldataList.Add((int)message.Type, frmPersonaldata);
				loadPopUpWindowTexts(PopUpWindowTypes.PersonalData, frmPersonaldata);
				frmPersonaldata.Closed += new System.EventHandler(frmPersonaldata_Closed);
				frmPersonaldata.EventButton += new PersonalDataWindowEventHandler(frmPersonaldata_EventButton);
				this.BringToFront();
				frmPersonaldata.Location = new Point(this.Location.X + 30, this.Location.Y + 30);
				// The personal data window is forced topmost, independently of the main form's
				// always-on-top setting.
				frmPersonaldata.TopMost = true;
				frmPersonaldata.Show(); 
			}
		}

		private void personaldataWindowRemoveAll()
		{
			if (this.InvokeRequired)
			{
				BeginInvoke(new Action(personaldataWindowRemoveAll));
				return;
			}
			
			// Iterates over a copy of the values, because removing entries while enumerating the
			// dictionary itself would throw.
			foreach (PersonalDataWindow window in new List<PersonalDataWindow>(frmPersonaldataList.Values))
			{
                // Each window is removed using its own MessageBoxType as the key.
                frmPersonaldataList.Remove((int)window.MessageBoxType);
                if (window != null && !window.IsDisposed)
				{
					window.Dispose();
				}
			}
		}

		/// <summary>
		/// Finds the given window by reference and removes it under its MessageBoxType key. A null
		/// argument removes every window, and a window not in the dictionary is ignored.
		/// </summary>
		private void personaldataWindowRemove(PersonalDataWindow wnd)
		{
			if(this.InvokeRequired) 
			{
				BeginInvoke(new Action<PersonalDataWindow>(personaldataWindowRemove), new Object[] { wnd });
				return;
			}

			if (wnd == null)
			{
				personaldataWindowRemoveAll();
				return;
			}
			PersonalDataWindow window = null;
			int type = -1;
			foreach(PersonalDataWindow win in frmPersonaldataList.Values)
			{
				if (win != null && !win.IsDisposed && win == wnd)
				{
					window = win;
					type = (int)win.MessageBoxType;
					break;
				}
			}
			if (type != -1)
			{
				frmPersonaldataList.Remove(type);
				if (window != null && !window.IsDisposed)
				{
					window.Dispose();
				}
			}
		}

		/// <summary>
		/// Removes the window stored for the message's type, if any. A null message removes every
		/// window.
		/// </summary>
		private void personaldataWindowRemove(GUIMessages.Message message)
		{
			if(this.InvokeRequired) 
			{
				BeginInvoke(new Action<GUIMessages.Message>(personaldataWindowRemove), new Object[] { message });
				return;
			}
			
			if (message == null)
			{
				personaldataWindowRemoveAll();
				return;
			}
			if (frmPersonaldataList.ContainsKey((int)message.Type))
			{
                PersonalDataWindow frmPersonaldata = frmPersonaldataList[(int)message.Type];
                frmPersonaldataList.Remove((int)message.Type);
				if (frmPersonaldata != null && !frmPersonaldata.IsDisposed)
				{
					frmPersonaldata.Dispose();
				}
			}

		}

		#endregion

		#region SETTINGS

		/// <summary>
		/// Opens the settings window once. An existing window is kept as it is.
		/// </summary>
		private void settingsWindowShow()
		{
			string regExLangs = regEx_AllLanguages;
			// Modules with the study1280Settings feature pass a narrower language pattern to the
			// language list.
			if (InThisModule(moduleFeatureTypes.study1280Settings))
			{
				// Limit studies for en-* and zh-*
				regExLangs = MainForm.regEx_Study1280Languages;
			}
			if (settingsControlWindow == null)
			{
				settingsControlWindow = new SettingsControlWindow(this.logIdPrefix, styleGuide, bmpLibrary, rm, uiData.ApplicationStartDirectory,
						MainForm.defaultTranslationFile, ".resources", regExLangs);
				loadPopUpWindowTexts(PopUpWindowTypes.Settings);

				bool topMost = false;
				if (myDataReader!=null)
				{
					// Reads the always-on-top flag the same way as readTopMost, so the checkbox
					// matches what readTopMost applies.
					topMost = stringToBoolean(Convert.ToString(myDataReader.Get(DataReader.ReaderDataType.AlwaysOnTop,null)));
				}
				settingsControlWindow.SetPropertyBool(SettingsWindowControlType.AlwaysOnTopCheck, topMost);
				settingsControlWindow.SetPropertyBool(SettingsWindowControlType.AudioGraphCheck, uiData.AudioGraphShowing);
				// The audio graph option is shown only when the module has the audioGraph feature.
				settingsControlWindow.SetProperty(SettingsWindowPropertyType.AudioGraphSelectionVisible, InThisModule(moduleFeatureTypes.audioGraph));

				settingsControlWindow.Closed += new System.EventHandler(SettingsControlWindow_Closed);
				settingsControlWindow.EventButton += new SettingsWindowEventHandler(SettingsControlWindow_EventButton);

				// Shown with the main form as owner; the location is set afterwards, offset 30
				// pixels from the form's corner.
				settingsControlWindow.Show(this);
				settingsControlWindow.Location = new Point(this.Location.X + 30, this.Location.Y + 30);
			}
		}

		private void settingsWindowRemove()
		{
			if (settingsControlWindow != null)
			{
				settingsControlWindow.Dispose();
				settingsControlWindow = null;
			}
		}

		#endregion

		#region BOOKMARK NAME

		/// <summary>
		/// Creates the bookmark name window only if none is open, offset 30 pixels from the main
		/// form; bookmarkNameWindowRemove disposes it and clears the field so the next call creates
		/// a new one.
		/// </summary>
		private void bookmarkNameWindowShow()
		{
			if (this.BookmarkNameWindowControl == null)
			{
				this.BookmarkNameWindowControl = new BookmarkNameWindowControl(styleGuide, bmpLibrary);
				loadPopUpWindowTexts(PopUpWindowTypes.BookmarkName);

				this.BookmarkNameWindowControl.Closed += new System.EventHandler(BookmarkNameWindowControl_Closed);
				this.BookmarkNameWindowControl.EventButton += new BookmarkNameWindowEventHandler(BookmarkNameWindowControl_EventButton);
                this.BookmarkNameWindowControl.AutoScaleMode = AutoScaleMode;

				this.BookmarkNameWindowControl.Show();
				this.BookmarkNameWindowControl.Location = new Point(this.Location.X + 30, this.Location.Y + 30);
			}

		}

		private void bookmarkNameWindowRemove()
		{
			if (this.BookmarkNameWindowControl != null)
			{
				this.BookmarkNameWindowControl.Dispose();
				this.BookmarkNameWindowControl = null;
			}
		}

		#endregion
	}
}
