/*
 * Single-instance startup context for the student application, built on the Visual Basic
 * application framework. The constructor filters the command line, dropping switches and keeping
 * the other arguments in order. OnCreateMainForm later passes those arguments to the MainForm it
 * builds. When another launch is forwarded through StartupNextInstance, the running main form is
 * shown. That launch may tell it to exit, switch to tutor-player mode, or open a file named by the
 * arguments. Unhandled exceptions are logged and then rethrown.
 */
using Microsoft.VisualBasic.ApplicationServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Logger;
using Logger.LoggerClient;

namespace StudentApplication
{
    // Custom application/startup context
    class StudentApplicationBase : WindowsFormsApplicationBase
    {
        private string[] initialArguments;

        // Hides the inherited Log property, so Log.LogInformation(...) binds to the logger.
        private static new readonly Log Log = null;


        public StudentApplicationBase(string[] args)
        {
            int processId = Process.GetCurrentProcess().Id;
            Log.LogInformation("StudentApplicationBase", $"Constructor pid={processId} args=\"" + String.Join(" ", args) + "\"");

            // Single-instance is the default, and a /newinstance argument anywhere in the list
            // turns it off for this process.
            IsSingleInstance = true;

            List<string> orderedArgList = new List<string>();
            foreach (string arg in args)
            {
                // Switch names are matched case-insensitively.
                if (arg.ToLowerInvariant().Equals("/newinstance"))
                {
                    IsSingleInstance = false;
                    Log.LogInformation("StudentApplicationBase", $"HandleNewInstance IsSingleInstance={IsSingleInstance}");
                }
                else if (arg.ToLowerInvariant().Equals("/debug"))
                {
                    Log.LogInformation("StudentApplicationBase", "Debug=True");
                    if (!Debugger.IsAttached)
                    {
                        // Debugger.Launch is called only when no debugger is attached yet.
                        Debugger.Launch();
                    }
                }
                else if (arg.ToLower() == "/tutorplayer" || (arg.StartsWith("/") && arg.IndexOf('/', 1) < 0) || arg.StartsWith("-"))
                {
                    // Do nothing, these arguments are for consumption by Tutor
                }
                else
                {
                    // Kept arguments are those not matched above: "/verbose" and "-x" are dropped,
                    // while "/tmp/a.x" is kept because it has a second slash after the first
                    // character.
                    orderedArgList.Add(arg);
                }
            }

            initialArguments = orderedArgList.ToArray();
            
            StartupNextInstance += new StartupNextInstanceEventHandler(this_StartupNextInstance);
            UnhandledException += new Microsoft.VisualBasic.ApplicationServices.UnhandledExceptionEventHandler(this_UnhandledException);

            Log.LogInformation("StudentApplicationBase", "ConstructorComplete IsSingleInstance=" + IsSingleInstance.ToString());
        }

        /// <summary>
        /// Logs the message, then throws the same exception object again so the failure still
        /// propagates.
        /// </summary>
        private void this_UnhandledException(object sender, Microsoft.VisualBasic.ApplicationServices.UnhandledExceptionEventArgs e)
        {
            Log.LogError("StudentApplicationBase", $"Unhandled Exception: {e.Exception.Message}");
            throw e.Exception;
        }


        /// <summary>
        /// Runs in the existing instance when a later launch is forwarded to it, and does nothing
        /// unless the main form is a MainForm.
        /// </summary>
        private void this_StartupNextInstance(object sender, StartupNextInstanceEventArgs e)
        {
            Log.LogInformation("StudentApplicationBase", "this_StartupNextInstance called");
            MainForm fm = this.MainForm as MainForm;

            if (this.MainForm is MainForm)
            {
                Log.LogInformation("StudentApplicationBase", "StartupNextInstance MainFormExists=yes");
                this.MainForm.Visible = true;
                this.MainForm.BringToFront();

                try
                {
                    MainForm theForm = this.MainForm as MainForm;
                    StringBuilder nonFlaggedArgsSB = new StringBuilder();

                    foreach (string arg in e.CommandLine)
                    {
                        // /KILLME is compared case-sensitively and ends handling at once, before
                        // any file is opened, so arguments after it are ignored.
                        if (arg == "/KILLME")
                        {
                            theForm.Exit();
                            fm.Exit();
                            return;
                        }
                        else if (arg.ToLower() == "/tutorplayer")
                        {
                            // Tutor-player mode is only switched on here, never off.
                            theForm.internal_IsTutorPlayer = true;
                            Log.LogInformation("StudentApplicationBase", $"SetValue internal_IsTutorPlayer=\"{theForm.internal_IsTutorPlayer}\"");
                        }
                    }

                    // Non-flag arguments (a path holding a second "/" is not a flag) are joined with a
                    // space between them. That rebuilds a path passed unquoted in pieces, e.g. C:\My
                    // and File.x give "C:\My File.x".
                    foreach (string arg in e.CommandLine)
                    {
                        if ((!arg.StartsWith("/") || arg.IndexOf('/', 1) > 0) && !arg.StartsWith("-"))
                        {
                            nonFlaggedArgsSB.Append(arg);
                            nonFlaggedArgsSB.Append(" ");
                        }
                    }
                    // TrimEnd removes the trailing separator. With no kept arguments the path
                    // check below fails and only a warning is logged.
                    string commandLine = nonFlaggedArgsSB.ToString().TrimEnd();

                    Log.LogInformation("StudentApplicationBase", "Commandline args=\"" + commandLine + "\"");

                    // When CanOpenFile is false, the request is dropped after logging.
                    if (theForm.CanOpenFile)
                    {
                        if (File.Exists(commandLine))
                        {
                            Log.LogInformation("StudentApplicationBase", $"Opening file path=\"{commandLine}\"");
                            fm.LoadFile(commandLine);
                            Log.LogInformation("StudentApplicationBase", $"LoadFileSuccess path=\"{commandLine}\"");
                        }
                        else
                        {
                            Log.LogInformation("StudentApplicationBase", "Command line does not represent an existing file.");
                            Log.LogWarning("StudentApplicationBase", $"LoadFileFailed Reason=DoesNotExist path=\"{commandLine}\"");
                        }
                    }
                    else
                    {
                        Log.LogInformation("StudentApplicationBase", $"StartupNextInstance CanOpenFile={theForm.CanOpenFile}");
                        Log.LogInformation("StudentApplicationBase", "Student is in such a state that a file cannot be opened.");
                    }                   
                }
                catch (Exception ex)
                {
                    // Any exception from the form calls is logged with its full text and not
                    // rethrown, so a bad forwarded launch leaves the running instance up.
                    Log.LogError("StudentApplicationBase", ex.ToString());
                }
            }
        }

        /// <summary>
        /// Builds the MainForm from the filtered startup arguments only when none is set. Otherwise
        /// it logs a warning and the current stack trace instead of replacing the form.
        /// </summary>
        protected override void OnCreateMainForm()
        {
            if (base.MainForm == null)
            {
                Log.LogInformation("StudentApplicationBase", "CreateMainForm");
                base.MainForm = new MainForm(initialArguments);
                Log.LogInformation("StudentApplicationBase", "CreateMainFormSuccess");
            }
            else
            {
                Log.LogWarning("StudentApplicationBase", "MainFormCreateFailed");
                Log.LogWarning("StudentApplicationBase", new StackTrace().ToString());
            }
        }
    
    }
}
