// Stand-in for the sound mixer and the media player engine: keep their state and report it through events (no real audio).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace MixerControl
{
    public enum StudyAudioDevice { StudentIn, Microphone, LineIn, StereoMix }

    public class VolumeChangedEventArgs : EventArgs
    {
        public VolumeChangedEventArgs(StudyAudioDevice device, double volume)
        {
            Device = device;
            Volume = volume;
        }

        public StudyAudioDevice Device { get; }
        public double Volume { get; }
    }

    public class SidetoneChangedEventArgs : EventArgs
    {
        public SidetoneChangedEventArgs(bool isMuted)
        {
            IsMuted = isMuted;
        }

        public bool IsMuted { get; }
    }

    public class Mixer
    {
        private readonly Dictionary<StudyAudioDevice, double> volumes = new Dictionary<StudyAudioDevice, double>();
        private bool sidetone;

        public event EventHandler<VolumeChangedEventArgs> VolumeChanged;
        public event EventHandler<SidetoneChangedEventArgs> SidetoneChanged;
        public event EventHandler AudioDeviceEvent;

        public Mixer()
        {
            foreach (StudyAudioDevice d in Enum.GetValues(typeof(StudyAudioDevice)))
            {
                volumes[d] = 0.75;
            }
            RecordingSource = StudyAudioDevice.Microphone;
        }

        public StudyAudioDevice RecordingSource { get; private set; }

        public double GetVolume(StudyAudioDevice d)
        {
            lock (volumes)
            {
                return volumes[d];
            }
        }

        public void SetVolume(StudyAudioDevice d, double v)
        {
            v = Math.Max(0.0, Math.Min(1.0, v));
            lock (volumes)
            {
                if (volumes[d] == v)
                {
                    return;
                }
                volumes[d] = v;
            }
            VolumeChanged?.Invoke(this, new VolumeChangedEventArgs(d, v));
        }

        public bool Mute { get; set; }

        public bool Sidetone
        {
            get { return sidetone; }
            set
            {
                if (sidetone != value)
                {
                    sidetone = value;
                    SidetoneChanged?.Invoke(this, new SidetoneChangedEventArgs(!value));
                }
            }
        }

        public bool SelectRecordingSource(StudyAudioDevice d)
        {
            if (d == StudyAudioDevice.StudentIn)
            {
                return false;
            }
            RecordingSource = d;
            return true;
        }
    }
}

namespace PlayerEngine
{
    public enum PlayerState { Stopped, Playing, Paused, Recording }

    public class MediaPlayer
    {
        private readonly object sync = new object();
        private Timer timer;
        private long length;
        private long position;
        private PlayerState state = PlayerState.Stopped;

        public event EventHandler StateChanged;
        public event EventHandler PositionChanged;

        public MediaPlayer()
        {
            UpdatePositionInterval = 100;
            FileName = "";
        }

        public string FileName { get; private set; }
        public long Length { get { lock (sync) { return length; } } }
        public PlayerState State { get { lock (sync) { return state; } } }
        public bool HasStudentTrack { get; private set; }
        public int UpdatePositionInterval { get; set; }

        public long Position
        {
            get { lock (sync) { return position; } }
            set
            {
                lock (sync)
                {
                    position = Math.Max(0, Math.Min(length, value));
                }
                PositionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool Open(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            bool stream = path.StartsWith("mms://", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
            if (!stream && !File.Exists(path))
            {
                return false;
            }
            long len = stream ? 0 : readWavLength(path);
            stopTimer();
            lock (sync)
            {
                FileName = path;
                length = len;
                position = 0;
                state = PlayerState.Stopped;
                HasStudentTrack = false;
            }
            StateChanged?.Invoke(this, EventArgs.Empty);
            PositionChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void New()
        {
            stopTimer();
            lock (sync)
            {
                FileName = "";
                length = 0;
                position = 0;
                state = PlayerState.Stopped;
                HasStudentTrack = false;
            }
            StateChanged?.Invoke(this, EventArgs.Empty);
            PositionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Play()
        {
            lock (sync)
            {
                if (position >= length)
                {
                    position = 0;
                }
            }
            setState(PlayerState.Playing);
            startTimer();
        }

        public void Record()
        {
            lock (sync)
            {
                HasStudentTrack = true;
            }
            setState(PlayerState.Recording);
            startTimer();
        }

        public void Pause()
        {
            PlayerState s = State;
            if (s == PlayerState.Playing || s == PlayerState.Recording)
            {
                stopTimer();
                setState(PlayerState.Paused);
            }
        }

        public void Stop()
        {
            stopTimer();
            lock (sync)
            {
                position = 0;
            }
            setState(PlayerState.Stopped);
            PositionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ClearStudentTrack()
        {
            lock (sync)
            {
                HasStudentTrack = false;
            }
        }

        public bool Save(string path, int sampleRate, int bitsPerSample, int channels)
        {
            try
            {
                if (sampleRate <= 0 || channels <= 0 || (bitsPerSample != 8 && bitsPerSample != 16 && bitsPerSample != 24 && bitsPerSample != 32))
                {
                    return false;
                }
                int blockAlign = channels * bitsPerSample / 8;
                long frames = Length * sampleRate / 1000;
                long dataSize = frames * blockAlign;
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                using (BinaryWriter w = new BinaryWriter(fs, Encoding.ASCII))
                {
                    w.Write(Encoding.ASCII.GetBytes("RIFF"));
                    w.Write((uint)(36 + dataSize));
                    w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                    w.Write(16);
                    w.Write((short)1);
                    w.Write((short)channels);
                    w.Write(sampleRate);
                    w.Write(sampleRate * blockAlign);
                    w.Write((short)blockAlign);
                    w.Write((short)bitsPerSample);
                    w.Write(Encoding.ASCII.GetBytes("data"));
                    w.Write((uint)dataSize);
                    byte silence = bitsPerSample == 8 ? (byte)128 : (byte)0;
                    byte[] buffer = new byte[64 * 1024];
                    if (silence != 0)
                    {
                        for (int i = 0; i < buffer.Length; i++) { buffer[i] = silence; }
                    }
                    for (long left = dataSize; left > 0; left -= buffer.Length)
                    {
                        w.Write(buffer, 0, (int)Math.Min(buffer.Length, left));
                    }
                }
                FileName = path;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void setState(PlayerState s)
        {
            bool changed;
            lock (sync)
            {
                changed = state != s;
                state = s;
            }
            if (changed)
            {
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void startTimer()
        {
            int interval = UpdatePositionInterval > 0 ? UpdatePositionInterval : 100;
            lock (sync)
            {
                timer?.Dispose();
                timer = new Timer(tick, null, interval, interval);
            }
        }

        private void stopTimer()
        {
            lock (sync)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        private void tick(object unused)
        {
            int interval = UpdatePositionInterval > 0 ? UpdatePositionInterval : 100;
            bool ended = false;
            lock (sync)
            {
                if (timer == null)
                {
                    return;
                }
                if (state == PlayerState.Recording)
                {
                    position += interval;
                    if (position > length)
                    {
                        length = position;
                    }
                }
                else if (state == PlayerState.Playing)
                {
                    position = Math.Min(length, position + interval);
                    ended = position >= length;
                }
                else
                {
                    return;
                }
            }
            PositionChanged?.Invoke(this, EventArgs.Empty);
            if (ended)
            {
                stopTimer();
                setState(PlayerState.Stopped);
            }
        }

        private static long readWavLength(string path)
        {
            try
            {
                using (FileStream fs = File.OpenRead(path))
                using (BinaryReader r = new BinaryReader(fs, Encoding.ASCII))
                {
                    if (fs.Length < 12 || new string(r.ReadChars(4)) != "RIFF")
                    {
                        return 0;
                    }
                    r.ReadUInt32();
                    if (new string(r.ReadChars(4)) != "WAVE")
                    {
                        return 0;
                    }
                    long byteRate = 0;
                    while (fs.Position + 8 <= fs.Length)
                    {
                        string id = new string(r.ReadChars(4));
                        long size = r.ReadUInt32();
                        if (id == "fmt ")
                        {
                            long start = fs.Position;
                            r.ReadInt16();
                            r.ReadInt16();
                            r.ReadInt32();
                            byteRate = r.ReadInt32();
                            fs.Position = start + size;
                        }
                        else if (id == "data")
                        {
                            size = Math.Min(size, fs.Length - fs.Position);
                            return byteRate > 0 ? size * 1000 / byteRate : 0;
                        }
                        else
                        {
                            fs.Position += size;
                        }
                        if ((size & 1) == 1 && id != "data")
                        {
                            fs.Position += 1;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }
    }
}
