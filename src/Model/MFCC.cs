using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using AudioNote.Util;

namespace AudioNote.Model
{
    internal class MFCC : ICloneable {
        const bool mfccEnabled = true;
        const int maxAudioLibBufferMinutes = 20;

        const int mfccPaddingSeconds = 60;                  // how much MFCC-only data to capture before and after audio
        const int minMFCCDataLengthSeconds = 365;           // don't kill off MFCC-only data worth less than this amount
        const int maxAudioSizePercentage = 10;              // if mfcc data is over this percent of the audio, then strip it out

        const int mfccCaptureVersion = 1;                   // if the mfcc capture algo is improved, increment this and only capture to the latest version

        // Track the capture algorithm and audio library version being used, so we don't have to consider/process the old data
        int mfccDataVersion;

        // This is just a helper value for less overhead/faster calculations
        const int audioBytesPerSecond = 4194;



        MFCCInfo mfccInfo;
        ObservableList<byte> mfccData;

        DateTime? startTime;     // can be null
        DateTime? endTime;       // can be null









        public MFCC(MFCCInfo mfccInfo, DateTime? startTime, int mfccDataVersion) : this(mfccInfo, startTime, /*endTime*/ null, mfccDataVersion)
        {
            // allow overloaded constructor that doesn't specify end time (since this is pretty common)
        }

        public MFCC(MFCCInfo mfccInfo, DateTime? startTime, DateTime? endTime, int mfccDataVersion)
        {
            this.mfccInfo = mfccInfo;
            this.startTime = startTime;
            this.endTime = endTime;
            this.mfccDataVersion = mfccDataVersion;

            mfccData = new ObservableList<byte>();
            // Each change to the data moves endTime to startTime plus the data length, so an
            // explicit end time lasts only until the data changes.
            mfccData.ListChanged += new EventHandler<ListChangedEventArgs<byte>>(mfccData_ListChanged);
            mfccData.Capacity = mfccInfo.FramesPerHour * mfccInfo.BytesPerFrame;       // Allocate a full-hour's worth of space too start with - don't wanna copy this data, for performance reasons
        }





        public int FramesPerHour { get { return mfccInfo.FramesPerHour; } }
        public int BytesPerFrame { get { return mfccInfo.BytesPerFrame; } }
        public int EncodingScheme { get { return mfccInfo.EncodingScheme; } }

        public MFCCInfo MFCCInfo { get { return mfccInfo; } }


        public DateTime? StartTime { get { return startTime; } }

        public DateTime? EndTime
        {
            get
            {
                DateTime? v = null;

                // An explicit end time wins. Otherwise it is estimated, and it stays null when
                // there is no start time or the start is DateTime.MinValue.
                if (endTime.HasValue == true)
                {
                    v = endTime.Value;
                }
                else if (startTime.HasValue == true && startTime.Value > DateTime.MinValue && mfccData != null)
                {
                    // No EndTime - estimate it from the length of the MFCC data
                    v = startTime.Value.AddSeconds(MFCCDataLengthSeconds);
                }

                return v;
            }

            set
            {
                endTime = value;
            }
        }


        public int DataVersion { get { return mfccDataVersion; } }
        

        /// <summary>
        /// Keeps the MFCC data from mfccPaddingSeconds before the audio to mfccPaddingSeconds after
        /// it. Example: data from 10:00 with audio from 10:05 to 10:35 keeps 10:04 to 10:36, so the
        /// 240 s before 10:04 are cut, at BytesPerSecond bytes each. Cut spans are truncated to
        /// whole seconds.
        /// </summary>
        public void TrimLengthToAudio(DateTime audioStartTime, DateTime audioEndTime)
        {
            // Check for weird times
            if (audioEndTime <= audioStartTime)             // no duration to work with
            {
                return;
            }

            if (StartTime == null) { return; }              // if there's no MFCC data, then move on - nothing left to do
            if (EndTime == null) { return; }                // if there's no MFCC data, then move on - nothing left to do

            TimeSpan? leadingTimeCutSpan = null;            // how much cutting we need to do of leading MFCC data
            TimeSpan? trailingTimeCutSpan = null;           // how much cutting we need to do of trailing MFCC data

            int leadingByteCutOffset = 0;                   // how many bytes we need to cut at the MFCC start
            int trailingByteCutCount = 0;                   // how many bytes we need to cut at the end of the MFCC

            
            // Calc the MFCC capture time before the audio started, minus the padding seconds
            DateTime MFCCTimeBeforeAudioStarts = audioStartTime.AddSeconds(-mfccPaddingSeconds);


            // Calculate the leading cutting span
            leadingTimeCutSpan = MFCCTimeBeforeAudioStarts - startTime;


            // If the preceding data to be cut off the front is negative, then there's no data to cut off the front.
            // NOTE that this time will be negative if the user started recording MFCC data and THEN started recording audio ON TOP of it.
            if (leadingTimeCutSpan.Value.TotalMilliseconds < 0)
            {
                leadingTimeCutSpan = new TimeSpan(0);
            }
            else
            {
                // Calculate the number of bytes we need to delete off the front of the MFCC block data
                leadingByteCutOffset = (int)(leadingTimeCutSpan.Value.TotalSeconds) * BytesPerSecond;              // amount of bytes to cut off the START of this MFCC data
            }

                

            // Get another timespan object = how much time we're going to cut off the end of our MFCC-only data
            trailingTimeCutSpan = EndTime.Value - audioEndTime.AddSeconds(mfccPaddingSeconds);

                
            // If the time to be cut off the end of our MFCC-only area is negative, there's no data to cut off the end
            if (trailingTimeCutSpan.Value.TotalMilliseconds < 0)
            {
                trailingTimeCutSpan = new TimeSpan(0);
            }
            else
            {
                trailingByteCutCount = (int)(trailingTimeCutSpan.Value.TotalSeconds) * BytesPerSecond;               // amount of bytes to cut off the END of this MFCC data
            }

            



            // Now calc the length (in terms of MFCC data) remaining after the cuts
            int mfccPaddingBytes = mfccData.Count - (leadingByteCutOffset + trailingByteCutCount);



            // Calculate the size of the audio data, in bytes
            int audioSizeBytes = GetAudioSize(audioStartTime, audioEndTime);

            // Calculate the ratio of the MFCC padding to the audio data
            //  - if it's above x%, then nuke this data, and return
            int mfccPercentageOfAudioSize = 0;
            if (audioSizeBytes > 0)
            {
                // This is an integer percentage of the data left after the cuts against the audio
                // size. For example, 1,600,000 bytes against one hour of audio (15,098,400 bytes)
                // gives 10, which is kept.
                mfccPercentageOfAudioSize = (mfccPaddingBytes * 100) / audioSizeBytes;
            }



            // See if we need to nuke off ALL the padding
            if (audioSizeBytes == 0 || mfccPercentageOfAudioSize > maxAudioSizePercentage)
            {
                // Remove em!! All of em!!
                this.mfccData.Clear();
                // The times are cleared after the data, so a change handler run by Clear cannot
                // leave endTime set.
                this.startTime = null;
                this.endTime = null;

                return;
            }


            // There's MFCC to cut - check for no cutting needed
            if ((leadingByteCutOffset > 0) || (trailingByteCutCount > 0))
            {
                // Only cut MFCC data if there's a lot of it
                if (mfccPaddingBytes > (minMFCCDataLengthSeconds * BytesPerSecond))
                {
                    // Cut from the start
                    if (leadingByteCutOffset > 0)
                    {
                        // Cuts happen only when more than minMFCCDataLengthSeconds of data would
                        // remain; shorter data is left whole. The front is cut first, and the end
                        // index is then taken from the shortened list.
                        this.mfccData.RemoveRange(0, leadingByteCutOffset);
                    }

                    // Cut from the END
                    if (trailingByteCutCount > 0)
                    {
                        int startIndex = this.mfccData.Count - trailingByteCutCount;
                        this.mfccData.RemoveRange(startIndex, trailingByteCutCount);
                    }


                    // Now adjust the capture start/end times
                    if (leadingByteCutOffset > 0)
                    {
                        this.startTime = this.startTime + leadingTimeCutSpan;               //add the CUT SPAN to the start time
                    }

                    // The end time is derived again from the whole seconds of data left, not
                    // carried over.
                    this.endTime = this.startTime.Value.AddSeconds(MFCCDataLengthSeconds);      //recalc from the new start time and the remaining data
                }
            }
        }

        /// <summary>
        /// The data is copied into a list that already has one hour's capacity; mfccInfo and the
        /// times are copied as they are.
        /// </summary>
        public object Clone()
        {
            // Construct a new MFCC object
            MFCC cloneMFCC = new MFCC(mfccInfo, startTime, endTime, mfccDataVersion);

            // DON'T Set the array of data - this just 2x's the array after the constructor put down the right array size
            cloneMFCC.mfccData.InsertRange(0, mfccData);
            return cloneMFCC;
        }



        // PUBLIC PROPERTIES
        public static int MaxAudioLibraryBufferMinutes { get { return maxAudioLibBufferMinutes; } }
        /// <summary>
        /// This is the marshalled size of an MFCCInfo, in bytes.
        /// </summary>
        public static int MFCCInfoSize { get { return Marshal.SizeOf<MFCCInfo>(default(MFCCInfo)); } }

        public static bool Enabled { get { return mfccEnabled; } }
        public static int CaptureVersion { get { return mfccCaptureVersion; } }


        // PUBLIC METHODS
        public int MFCCDataLength
        {
            get
            {
                // The public data accessors all lock the list itself, so a subclass that locks
                // MFCCData excludes them too.
                lock (mfccData)
                {
                    return mfccData.Count;
                }
            }
        }

        public byte[] GetMFCCData()
        {
            lock (mfccData)
            {
                return mfccData.ToArray();
            }
        }

        public void SetMFCCData(IEnumerable<byte> newData)
        {
            lock (mfccData)
            {
                // Clear and AddRange run under one lock, so readers that lock never see the list
                // half replaced.
                mfccData.Clear();
                mfccData.AddRange(newData);
            }
        }

        public void AppendMFCCData(IEnumerable<byte> data)
        {
            lock (mfccData)
            {
                mfccData.AddRange(data);
            }
        }



        // PROTECTED METHODS
        protected ObservableList<byte> MFCCData
        {
            get
            {
                return mfccData;
            }
        }




        // PRIVATE METHODS
        private int MFCCDataLengthSeconds
        {
            get
            {
                int lengthSeconds = 0;
                int bytesPerSecond = BytesPerSecond;
                if (bytesPerSecond > 0)
                {
                    // Whole seconds, truncated: 10,000 bytes at 2,600 bytes per second gives 3.
                    // The result is 0 when the rate is 0.
                    lengthSeconds = mfccData.Count / bytesPerSecond;
                }
                return lengthSeconds;
            }
        }

        private int BytesPerSecond
        {
            get
            {
                int bytesPerSecond = 0;

                int bytesPerHour = BytesPerHour;
                if (bytesPerHour > 0)
                {
                    // Integer division: 26 bytes × 360,000 frames = 9,360,000 bytes per hour gives
                    // 2,600 per second. Below 3,600 bytes per hour this is 0, and lengths and cuts
                    // then come out as 0.
                    bytesPerSecond = bytesPerHour / 3600;
                }

                return bytesPerSecond;
            }
        }

        private int BytesPerHour
        {
            get
            {
                return mfccInfo.BytesPerFrame * mfccInfo.FramesPerHour;
            }
        }

        private int GetAudioSize(DateTime audioStartTime, DateTime audioEndTime)
        {
            // Calculate the duration of the audio in seconds
            TimeSpan audioDuration = audioEndTime - audioStartTime;
            // Truncated to whole seconds: 90.7 s gives 90 × 4194 = 377,460 bytes.
            int audioDurationSeconds = (int)audioDuration.TotalSeconds;

            // Calculate and return the size in bytes
            int audioSizeBytes = audioDurationSeconds * audioBytesPerSecond;
            return audioSizeBytes;
        }

        private void mfccData_ListChanged(object sender, ListChangedEventArgs<byte> e)
        {
            // Keep the EndTime in step with the amount of MFCC data
            int bytesPerSecond = BytesPerSecond;
            // Without a start time or a byte rate, endTime is left as it was.
            if (this.startTime.HasValue && bytesPerSecond > 0)
            {
                this.endTime = this.startTime.Value.AddSeconds(mfccData.Count / bytesPerSecond);
            }
        }

    }
}
