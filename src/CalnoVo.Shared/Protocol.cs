/*
 * Shared wire contract for a remote-screen session. Screen updates travel as FramePackets made of
 * image tiles, and input travels back as InputPackets. Most other members are string constants:
 * event names, edition names, media kinds, session results and media states. Because they are
 * plain strings, a value sent by one side matches only if the other side compares it exactly,
 * including case.
 */
using System;
using System.Collections.Generic;

namespace CalnoVo.Shared;

/// <summary>
/// None is 0, so any InputPacket whose Button is never set carries MouseBtn.None.
/// </summary>
public enum MouseBtn { None = 0, Left = 1, Right = 2, Middle = 3 }
public enum InputKind { MouseMove, MouseDown, MouseUp, MouseWheel, KeyDown, KeyUp }

/// <summary>
/// Carries the screen size together with a list of tiles. KeyFrame marks the packet as a key frame,
/// the kind that ClientEvents.RequestKeyFrame asks for.
/// </summary>
public class FramePacket
{
    public int ScreenWidth { get; set; }
    public int ScreenHeight { get; set; }
    public bool KeyFrame { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null, so code that reads a packet with no tiles can loop
    /// without a null check.
    /// </summary>
    public List<FrameTile> Tiles { get; set; } = new();
}

/// <summary>
/// X, Y, Width and Height place the tile. Data starts as an empty array, not null.
/// </summary>
public class FrameTile
{
    public int X { get; set; }
    public int Y { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public byte[] Data { get; set; } = Array.Empty<byte>();   // JPEG
}

/// <summary>
/// Every InputKind uses this single shape. Fields a given kind does not set keep their defaults: 0
/// for the numbers and MouseBtn.None for Button.
/// </summary>
public class InputPacket
{
    public InputKind Kind { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public MouseBtn Button { get; set; }
    public int Delta { get; set; }
    public int KeyCode { get; set; }
}

public static class AgentEditions
{
    public const string School = "school";
    public const string Kids = "kids";
    public const string Android = "android";
    public const string Web = "web";
    /// <summary>
    /// The pattern is an exact ordinal string match, so "kids" passes while "Kids" and null both
    /// return false.
    /// </summary>
    public static bool IsValid(string edition)
        => edition is School or Kids or Android or Web;
}

public static class MediaKinds
{
    public const string Camera = "camera";
    public const string Audio = "audio";
    public const string ViewerCamera = "mycam";   // operator yuz kamerasi
    /// <summary>
    /// Only Camera and Audio pass; ViewerCamera ("mycam") returns false here.
    /// </summary>
    public static bool IsValid(string kind) => kind is Camera or Audio;
}

public class ChatMessage
{
    public bool FromKid { get; set; }
    /// <summary>
    /// Body defaults to "" rather than null.
    /// </summary>
    public string Body { get; set; } = "";
    /// <summary>
    /// If it is never set, CreatedUtc stays DateTime.MinValue.
    /// </summary>
    public DateTime CreatedUtc { get; set; }
}

public static class AudioFormat
{
    public const int SampleRate = 16000;
    public const int ChunkSamples = 640;      // 40 ms — jonli
    public const int MaxChunkBytes = 16384;   // 16 KB
    /// <summary>
    /// At 524288 bytes, a camera frame may be 32 times larger than an audio chunk (16384 × 32).
    /// </summary>
    public const int MaxCameraFrameBytes = 524288;  // 512 KB — JPEG kadr
}

/// <summary>
/// Outcome codes are sent as lowercase strings, for example "not-yours" for NotYours.
/// </summary>
public static class SessionResult
{
    public const string Accepted = "accepted";
    public const string Pending = "pending";
    public const string Offline = "offline";
    public const string WrongPassword = "wrong";
    public const string Busy = "busy";
    public const string Unauthorized = "unauthorized";
    public const string NotYours = "not-yours";
}

public static class TransferLimits
{
    /// <summary>
    /// Declared as long so it compares directly with 64-bit file lengths; 99614720 is 95 × 1048576.
    /// </summary>
    public const long MaxFileSize = 99614720;       // 95 MB
    public const int MaxClipboardChars = 1000000;   // matnli clipboard chegarasi
}

/// <summary>
/// Each constant's value is spelled exactly like its field name, for example Frame is "Frame".
/// Renaming a value changes the event name on the wire.
/// </summary>
public static class ClientEvents
{
    public const string SessionRequested = "SessionRequested";
    public const string SessionStarted = "SessionStarted";
    public const string Input = "Input";

    public const string FrameAck = "FrameAck";
    public const string RequestKeyFrame = "RequestKeyFrame";

    public const string SessionAccepted = "SessionAccepted";
    public const string SessionRejected = "SessionRejected";
    public const string Frame = "Frame";
    public const string SessionEnded = "SessionEnded";
    public const string Config = "Config";
    public const string ShowMessage = "ShowMessage";
    public const string MessageReply = "MessageReply";
    public const string NewAgentMessage = "NewAgentMessage";
    public const string NewParentMessage = "NewParentMessage";
    public const string ForceExit = "ForceExit";
    public const string SetLabel = "SetLabel";
    public const string SetClipboard = "SetClipboard";

    // fayl uzatish
    public const string FileOffered = "FileOffered";
    public const string PickFileToSend = "PickFileToSend";
    public const string PickFolderToSend = "PickFolderToSend";
    public const string Clipboard = "Clipboard";
    public const string FileDelivered = "FileDelivered";
    public const string FileFailed = "FileFailed";
    public const string FileAvailable = "FileAvailable";

    // media
    public const string MediaRequested = "MediaRequested";
    public const string MediaStop = "MediaStop";
    public const string AudioToAgent = "AudioToAgent";
    public const string CameraAck = "CameraAck";
    public const string ViewerCameraStart = "ViewerCameraStart";
    public const string ViewerCameraFrame = "ViewerCameraFrame";
    public const string ViewerCameraStop = "ViewerCameraStop";
    public const string CameraSwitch = "CameraSwitch";
    public const string MediaState = "MediaState";
    public const string CameraFrame = "CameraFrame";
    public const string AudioFromAgent = "AudioFromAgent";
    public const string ViewerCameraAck = "ViewerCameraAck";

}

/// <summary>
/// Media state values are lowercase words, so received text must match them exactly.
/// </summary>
public static class MediaStates
{
    public const string Asking = "asking";         // agent → foydalanuvchi ruxsatini so'rayapti
    public const string Started = "started";
    public const string Rejected = "rejected";     // foydalanuvchi rad etdi
    public const string Unavailable = "unavailable";
    public const string Failed = "failed";
    public const string Stopped = "stopped";
    public const string Single = "single";
    public const string Switched = "switched";
}
