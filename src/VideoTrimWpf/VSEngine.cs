using System;
using System.Runtime.InteropServices;

namespace VideoTrimWpf
{
    public class VSEngine
    {
        // This structure holds stream information for the video.
        // This is data that will be retrieved after loading but is
        // required for all UI actions.
        [StructLayout(LayoutKind.Sequential)]
        public struct VideoData
        {
            public int width; // Width
            public int height; // Height
            public int frame_count; // Number of frames in this video
            /// <summary>
            /// For example, 1920 x 1080 gives 6220800 bytes per frame.
            /// </summary>
            public int frame_size; // nWidth * nHeight * 3 (RGB)
            public double frame_rate; // frames per second
            public int bit_rate; // bits per second (IN ORIGINAL FILE, NOT OUR PROCESSED VERSION)
            public double play_time; // play_time is in seconds
            public IntPtr handle;
            public IntPtr bytes;
        };

        public enum VSE_SaveType
        {
             x264_Mov = 0,
             x264_Mp4 ,
             mpeg4_Mov,
             mpeg4_Mp4 
        };

        // This enum is NOT ORDER SPECIFIC
        public enum VSE_Errors
        {
            /// <summary>
            /// Native calls return plain ints that are cast here, so a code outside these values
            /// still casts without error and must be checked by value.
            /// </summary>
            GenericFailure = -1,    // Something bad happened
            Success = 0,            // Things appear to be fine
            FileNotLoaded = 1,      // User attempted a function that requires a file to be loaded, with no file loaded
            VideoCodecNotSupported = 2, // Opened a file with a codec this DLL doesn't support
            AudioCodecNotSupported = 3
        }

        public enum VSE_CallbackStates
        {
            Running = 0, // Regular position update
            Stopped = 1, // Useful for stopping timers. The progress of this state is pretty meaningless.
            Muxing = 2, // Indicates final muxing phase of file-save
            Completed = 3, // The progress callback when the operation has completed.
            SingleFrameUpdate = 4 // Intended for progress callbacks. Like the Start() callback, a single call is made with the BGR data for a single frame (assuming Resume() was called first). Useful for when you Start() to load a file and then Stop(), and want to show a frame. While you could alternatively Resume() to the first frame, this method is faster.
        }

        public enum VSE_Rotation
        {
            Rotate_0 = 0,
            Rotate_90,
            Rotate_180,
            Rotate_270
        }

        public enum VSE_RealtimeCallbackType
        {
            HorzPanShot = 0,
            VertPanShot,
            Roll,
            Zoom,
            HorzTilt,
            VertTilt,
        }

        public enum ViewFlags_Enum
        {
                /// <summary>
                /// ViewFlags_Finish is zero, so OR-ing it in changes nothing. The other values are
                /// distinct bits and can be combined.
                /// </summary>
                ViewFlags_Finish    = 0x0,
                ViewFlags_SplitHrz  = 0x1,
                ViewFlags_SplitVrt  = 0x2,
                ViewFlags_Grid = 0x10,
                ViewFlags_SuppressWarning = 0x20,   
                ViewFlags_FillBorder = 0x100,
                ViewFlags_DynamicCamera = 0x1 << 12,
                ViewFlags_XRotationAxis = 0x1 << 13,
                ViewFlags_YRotationAxis = 0x1 << 14
        };

        // NOTE: you should use at least one option
        public enum ScanFlags_Enum
        {
                /// <summary>
                /// Each value is a separate bit, so options combine with bitwise OR before being
                /// passed as an int to SetDeshakeScanFlags.
                /// </summary>
                ScanFlags_Adjust	    		=	1,
                ScanFlags_Edge	        =	2,
                ScanFlags_ExtremeMoves   	=   4,
                ScanFlags_Fein		    	=	8,
                ScanFlags_Rollershutter		=	16,
                ScanFlags_RollershutterDistortion = 32,
                ScanFlags_SmartMotions      =   64
        };
        // These act as callbacks
        public delegate int ProgressCallback(double dProgress, int nState);
        public delegate int RealTimeGraphCallback(int nFrame, float fData);
        
        /// <summary>
        /// Filled only by LoadFile, so it stays all defaults until a file has been loaded. The Data
        /// property returns a copy of the struct.
        /// </summary>
        VideoData _Data;
        public VideoData Data { get { return _Data;} }

        private class UNManaged
        {
            #region CLASS METHODS

            [DllImport("TVSUnmanaged.dll", EntryPoint = "InitUnmanaged")]
            public static extern int InitUnmanaged(ProgressCallback pcPlayCallback);
            [DllImport("TVSUnmanaged.dll", EntryPoint = "DestroyUnmanaged")]
            public static extern int DestroyUnmanaged();
            // Toggles playback- if in a stopped state this will start playing,
            // a playing state stops playback. Returns error codes, or identifier
            // for the new state (VSE_Playing or VSE_Stopped).
            [DllImport("TVSUnmanaged.dll", EntryPoint = "Start")]
            public static extern int Start(bool bResetToStart);

            [DllImport("TVSUnmanaged.dll", EntryPoint = "Stop")]
            public static extern int Stop();

            [DllImport("TVSUnmanaged.dll", EntryPoint = "StartAnalysis")]
            public static extern int StartAnalysis(ProgressCallback pcAnalysisCallback);

            [DllImport("TVSUnmanaged.dll", EntryPoint = "StopAnalysis")]
            public static extern int StopAnalysis();

            // Type is one of the flags defined above
            [DllImport("TVSUnmanaged.dll", EntryPoint = "SaveFile", CharSet=CharSet.Auto)]
            public static extern int SaveFile(string strFilePath, VSE_SaveType type, ProgressCallback pcCallback);

            // Sets the current volume level- no error checking is performed.
            [DllImport("TVSUnmanaged.dll", EntryPoint = "SetVolume")]
            public static extern int SetVolume(int nVolume);

            // Turn sound output on or off
            [DllImport("TVSUnmanaged.dll", EntryPoint = "ToggleMute")]
            public static extern int ToggleMute(bool bMute);

            [DllImport("TVSUnmanaged.dll", EntryPoint = "Seek")]
            public static extern int Seek(double dPosition);

            // Specifies the range of the video (in seconds) that you want to deshake
            // The default is the entire duration of the video
            [DllImport("TVSUnmanaged.dll", EntryPoint = "SetDeshakeRange")]
            public static extern int SetDeshakeRange(double dStart, double dEnd);

            [DllImport("TVSUnmanaged.dll", EntryPoint = "LoadFile", CharSet = CharSet.Auto)]
            public static extern int LoadFile(string strFilePath, ref VideoData data);

            [DllImport("TVSUnmanaged.dll", EntryPoint = "SetDeshakeScanFlags")]
            public static extern int SetDeshakeScanFlags(int nDeshakeOptions);

            [DllImport("TVSUnmanaged.dll", EntryPoint = "SetDeshakeViewFlags")]
            public static extern int SetDeshakeViewFlags(int nDeshakeOptions);

            [DllImport("TVSUnmanaged.dll", EntryPoint = "RegisterForGraphCallback")]
            public static extern int RegisterForGraphCallback(RealTimeGraphCallback graphCallBack, int nCallbackType);

            [DllImport("TVSUnmanaged.dll", EntryPoint = "SetRotation")]
            public static extern int SetRotation(int nRotation);
            

            #endregion
        };

        #region Constructors

        /// <summary>
        /// The play callback is passed straight to native code, so the caller has to keep its
        /// delegate referenced for the whole life of the engine.
        /// </summary>
        public VSEngine(ProgressCallback pcPlayCallback)
        {
            UNManaged.InitUnmanaged(pcPlayCallback);
        }
        
        #endregion

        #region Public Methods

        public void DestroyVSEngine()
        {
            UNManaged.DestroyUnmanaged();
        }

        public VSE_Errors LoadFile(string strFilePath)
        {
            return (VSE_Errors)(UNManaged.LoadFile(strFilePath, ref _Data));
        }

        // Start playback or reset+start playback. Subsequent calls will effectively do nothing,
        // unless we've stopped playback and playback has ended (in which case it will
        // restart playback)
        public VSE_Errors Start()
        {
            // true restarts from the beginning, while Resume passes false to continue from the
            // stopped position.
            return (VSE_Errors)(UNManaged.Start(true));
        }

        // Useful after calling stop to resume playback at the spot it was stopped.
        public VSE_Errors Resume()
        {
            return (VSE_Errors)(UNManaged.Start(false));
        }

        // Stop playback
        public VSE_Errors Stop()
        {
            return (VSE_Errors)(UNManaged.Stop());
        }

        // Generate deshake info by analyzing our video file.
        public VSE_Errors StartAnalysis(ProgressCallback pcAnalysisCallback)
        {
            return (VSE_Errors)(UNManaged.StartAnalysis(pcAnalysisCallback));
        }

        // As usual, a smoother way to stop our callbacks.
        public VSE_Errors StopAnalysis()
        {
            return (VSE_Errors)(UNManaged.StopAnalysis());
        }

        // Writes our video file to disk.
        public VSE_Errors SaveFile(string strFilePath, VSE_SaveType type, ProgressCallback pcCallback)
        {
            return (VSE_Errors)(UNManaged.SaveFile(strFilePath, type, pcCallback));
        }

        // Basic controls. Seek is in seconds.
        public VSE_Errors SetVolume(int nVolume)
        {
            return (VSE_Errors)(UNManaged.SetVolume(nVolume));
        }

        public VSE_Errors Seek(double dPosition)
        {
            // Seek takes seconds, not a fraction, so a display fraction has to be multiplied by
            // Data.play_time first.
            return (VSE_Errors)(UNManaged.Seek(dPosition));
        }

        public VSE_Errors SetDeshakeRange(double dStart, double dEnd)
        {
            return (VSE_Errors)(UNManaged.SetDeshakeRange(dStart, dEnd));
        }

        public VSE_Errors SetDeshakeScanFlags(int nDeshakeOptions)
        {
            return (VSE_Errors)(UNManaged.SetDeshakeScanFlags(nDeshakeOptions));
        }

        public VSE_Errors SetDeshakeViewFlags(int nDeshakeOptions)
        {
            return (VSE_Errors)(UNManaged.SetDeshakeViewFlags(nDeshakeOptions));
        }

        public VSE_Errors Mute()
        {
            return (VSE_Errors)(UNManaged.ToggleMute(true));
        }

        public VSE_Errors UnMute()
        {
            return (VSE_Errors)UNManaged.ToggleMute(false);
        }

        public VSE_Errors RegisterForGraphCallback(RealTimeGraphCallback graphCallBack, VSE_RealtimeCallbackType nCallbackType)
        {
            // graphCallBack must outlive the registration. ucGraph keeps it in a field for this
            // reason.
            return (VSE_Errors)UNManaged.RegisterForGraphCallback(graphCallBack, (int)nCallbackType);
        }

        public VSE_Errors SetRotation(VSE_Rotation rotation)
        {
            // The enum value is passed as its index (0 to 3), so the enum order must match the
            // native rotation codes.
            return (VSE_Errors)UNManaged.SetRotation((int)rotation);
        }

        #endregion

    };
}
