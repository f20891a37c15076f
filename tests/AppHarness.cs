/*
 * Builds and drives the student program inside the test process through reflection. Create makes
 * the application object, has it build MainForm, and gives the form's uiData a fresh Postfix.
 * Start shows the form and pumps messages so its load code runs. Get and Call then reach
 * non-public instance members by name, and Close ends the form. App is one static field that each
 * Create overwrites, and the assembly attribute turns off parallel test runs.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using StudentApplication;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace StudentApplication.Tests
{
    /// <summary>
    /// Starts the program the way Main does: StudentApplicationBase creates MainForm in
    /// OnCreateMainForm, and showing it runs MainForm_Load and initLocals. Each start gets its own
    /// postfix, so its data file and registry path are its own.
    /// </summary>
    internal static class AppHarness
    {
        /// <summary>
        /// Covers instance members of any visibility but no static ones, so Get and Call can only
        /// reach instance fields, properties and methods.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public static StudentApplicationBase App;

        /// <summary>
        /// OnCreateMainForm is protected, so it is invoked by reflection, and the form is then read
        /// back from the base class's MainForm property. The postfix is "t" plus the first 8 hex
        /// digits of a new GUID, for example "t3f9a1c02". The form is not shown here; Start does
        /// that.
        /// </summary>
        public static MainForm Create(params string[] args)
        {
            var app = App = new StudentApplicationBase(args);
            typeof(StudentApplicationBase).GetMethod("OnCreateMainForm", Any).Invoke(app, null);
            var form = (MainForm)typeof(Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase)
                .GetProperty("MainForm", Any).GetValue(app);
            object uiData = Get(form, "uiData");
            uiData.GetType().GetField("Postfix").SetValue(uiData, "t" + Guid.NewGuid().ToString("N").Substring(0, 8));
            uiData.GetType().GetField("ShowUIAtStart").SetValue(uiData, true);
            return form;
        }

        // A silent PCM WAV: mono, 8000 Hz, 16 bits.
        public static byte[] Wav(int seconds)
        {
            var s = new System.IO.MemoryStream();
            var w = new System.IO.BinaryWriter(s);
            // 8000 samples a second times 2 bytes times 1 channel gives 16000 data bytes per
            // second. For 3 seconds that is 48000 data bytes and a RIFF size of 36 + 48000 =
            // 48036.
            int size = 16000 * seconds;
            w.Write("RIFF".ToCharArray()); w.Write(36 + size); w.Write("WAVEfmt ".ToCharArray()); w.Write(16);
            // The fmt chunk fields are format 1 (PCM), 1 channel, 8000 Hz, 16000 bytes a second,
            // block align 2 and 16 bits per sample; BinaryWriter writes them little-endian.
            w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(size); w.Write(new byte[size]);
            return s.ToArray();
        }

        public static MainForm Start(params string[] args)
        {
            MainForm form = Create(args);
            form.Show();
            Pump();
            return form;
        }

        /// <summary>
        /// Each round runs one Application.DoEvents and then sleeps 5 ms, so the default 20 rounds
        /// take at least about 100 ms. Pumping lets queued window messages and timer ticks run on
        /// the calling thread.
        /// </summary>
        public static void Pump(int times = 20)
        {
            for (int i = 0; i < times; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
        }

        /// <summary>
        /// GetField on a derived type does not return private fields declared in its base classes.
        /// The loop therefore searches each level with DeclaredOnly, from the runtime type upward,
        /// and checks fields before properties. If no level has the member, it throws with the
        /// runtime type's name.
        /// </summary>
        public static object Get(object target, string name)
        {
            Type type = target.GetType();
            while (type != null)
            {
                FieldInfo field = type.GetField(name, Any | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field.GetValue(target);
                PropertyInfo property = type.GetProperty(name, Any | BindingFlags.DeclaredOnly);
                if (property != null)
                    return property.GetValue(target);
                type = type.BaseType;
            }
            throw new MissingMemberException(target.GetType().Name, name);
        }

        /// <summary>
        /// Takes the first method whose name and parameter count match and checks no parameter
        /// types. With overloads of equal count, the one GetMethods lists first is used. Exceptions
        /// thrown by the method arrive wrapped in TargetInvocationException.
        /// </summary>
        public static object Call(object target, string name, params object[] args)
        {
            foreach (MethodInfo method in target.GetType().GetMethods(Any))
            {
                if (method.Name == name && method.GetParameters().Length == args.Length)
                    return method.Invoke(target, args);
            }
            throw new MissingMethodException(target.GetType().Name, name);
        }

        /// <summary>
        /// exitApproved is set to true before Close runs. Two pump rounds after Dispose let
        /// messages queued by the close be handled before the next test starts.
        /// </summary>
        public static void Close(MainForm form)
        {
            typeof(MainForm).GetField("exitApproved", Any).SetValue(form, true);
            form.Close();
            form.Dispose();
            Pump(2);
        }
    }
}
