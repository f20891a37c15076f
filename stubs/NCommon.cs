// Stand-in for the maker's common types library: annotation types, error codes and small shared classes.
namespace NCommon
{
    public enum TAnnotationType { HTML, Text, PollQueryAns, Marker, Subtitle, ReadingAid, Bookmark }

    public enum TError { SUCCESS = 0, FAILED = 1, NOT_FOUND = 2 }

    public interface IPlayerAnnotation
    {
        TAnnotationType Type { get; }
        long Position { get; }
        long Duration { get; }
        string Data { get; }
        bool Closable { get; }
    }

    public class PlayerAnnotation : IPlayerAnnotation
    {
        public PlayerAnnotation(TAnnotationType type, long position, long duration, string data, bool closable = false)
        {
            Type = type;
            Position = position;
            Duration = duration;
            Data = data;
            Closable = closable;
        }

        public TAnnotationType Type { get; }
        public long Position { get; }
        public long Duration { get; }
        public string Data { get; }
        public bool Closable { get; }

        public override string ToString()
        {
            return $"{Type} {Position}+{Duration}: {Data}";
        }
    }

    public enum SendTargetType { Tutor }

    public class MediaDriveCD
    {
    }

    public class MediaDvdDrive
    {
    }

    public class Globals
    {
        public enum RecorderFeatureMode { DefaultRecorder, Solo }
    }
}
