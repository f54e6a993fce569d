using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

using Android.OS;
using AudioNote.Controller;
using AudioNote.IO;
using AudioNote.Model;
using AudioNote.Util;
using AudioNote.Util.Undo;
using Xunit;

namespace AudioNote.Tests
{
	/// <summary>
	/// Recording from the microphone stand-in (a WAV file named by ZENREZA_MIC_WAV, a process-wide setting: so these
	/// tests run one at a time, in one collection) and playing documents through the native audio library stand-in.
	/// </summary>
	[Collection("Microphone")]
	public class AudioTests
	{
		const int Rate = 16000;
		const int MicLengthMs = 4800;
		const int BurstLengthMs = 600;
		static readonly int[] s_burstStartsMs = { 500, 2000, 3500 };
		const int ToleranceMs = 60;

		// The native library reads the process environment; Environment.SetEnvironmentVariable keeps its own copy.
		[DllImport("libc", EntryPoint = "setenv")]
		static extern int SetEnv(string name, string value, int overwrite);

		/// <summary>
		/// Writes a 16 kHz mono PCM WAV: three 1 kHz tone bursts with silence between them.
		/// </summary>
		static string MakeMicWav()
		{
			short[] samples = new short[Rate * MicLengthMs / 1000];
			foreach (int startMs in s_burstStartsMs)
			{
				for (int i = 0; i < Rate * BurstLengthMs / 1000; i++)
				{
					samples[Rate * startMs / 1000 + i] = (short)(10000 * Math.Sin(2 * Math.PI * 1000 * i / Rate));
				}
			}
			string path = Path.Combine(Path.GetTempPath(), "an-mic-" + Guid.NewGuid().ToString("N") + ".wav");
			using (var w = new BinaryWriter(File.Create(path)))
			{
				w.Write("RIFF".ToCharArray());
				w.Write(36 + samples.Length * 2);
				w.Write("WAVEfmt ".ToCharArray());
				w.Write(16);
				w.Write((short)1);
				w.Write((short)1);
				w.Write(Rate);
				w.Write(Rate * 2);
				w.Write((short)2);
				w.Write((short)16);
				w.Write("data".ToCharArray());
				w.Write(samples.Length * 2);
				foreach (short s in samples)
				{
					w.Write(s);
				}
			}
			return path;
		}

		static short[] ReadSamples(string wavPath)
		{
			byte[] data = File.ReadAllBytes(wavPath);
			int pos = 12;
			while (System.Text.Encoding.ASCII.GetString(data, pos, 4) != "data")
			{
				pos += 8 + BitConverter.ToInt32(data, pos + 4);
			}
			int length = Math.Min(BitConverter.ToInt32(data, pos + 4), data.Length - pos - 8);
			short[] samples = new short[length / 2];
			Buffer.BlockCopy(data, pos + 8, samples, 0, samples.Length * 2);
			return samples;
		}

		/// <summary>
		/// The runs of loud samples (start and length in ms), with gaps under 100 ms joined.
		/// </summary>
		static List<(int StartMs, int LengthMs)> ToneRuns(short[] samples)
		{
			var runs = new List<(int, int)>();
			int start = -1, last = -1;
			for (int i = 0; i < samples.Length; i++)
			{
				if (Math.Abs((int)samples[i]) > 1000)
				{
					if (start < 0 || i - last > Rate / 10)
					{
						if (start >= 0)
						{
							runs.Add((start * 1000 / Rate, (last - start) * 1000 / Rate));
						}
						start = i;
					}
					last = i;
				}
			}
			if (start >= 0)
			{
				runs.Add((start * 1000 / Rate, (last - start) * 1000 / Rate));
			}
			return runs;
		}

		/// <summary>
		/// Runs the UI loop (timers post their ticks to it) until <paramref name="done"/>.
		/// </summary>
		static void Pump(Func<bool> done, int timeoutMs = 15000)
		{
			var clock = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(clock.ElapsedMilliseconds < timeoutMs, "timed out");
				Looper.MainLooper.RunPending();
				Thread.Sleep(10);
			}
		}

		static AudioRecorder NewRecorderOnMicrophone(out string micPath)
		{
			micPath = MakeMicWav();
			SetEnv("ZENREZA_MIC_WAV", micPath, 1);
			return new AudioRecorder();
		}

		[Fact]
		public void Recorder_RecordsThreeToneBursts_FileHoldsTheAudioAndChunksStartAtTheBursts()
		{
			AudioRecorder recorder = NewRecorderOnMicrophone(out string mic);
			var store = EmbeddedAudioStore.CreateEmptyTempFile("rec.wav", AudioFormat.WAV);
			var chunks = new List<Chunk>();
			recorder.AddChunk += (s, e) => chunks.Add(e.Chunk);

			recorder.Start(store, Rate, 1, 0);
			Assert.Equal(RecordingState.RECORDING, recorder.State);
			Pump(() => recorder.Position.Milliseconds >= MicLengthMs + 200);
			recorder.Stop();

			Assert.Equal(RecordingState.STOPPED, recorder.State);
			short[] input = ReadSamples(mic);
			short[] recorded = ReadSamples(store.TempFilePath);
			Assert.InRange(recorded.Length * 1000 / Rate, recorder.Position.Milliseconds - 2, recorder.Position.Milliseconds + 2);
			Assert.Equal(input, recorded.Take(input.Length));
			Assert.All(recorded.Skip(input.Length), s => Assert.Equal(0, s));
			Assert.Equal(3, chunks.Count);
			for (int i = 0; i < 3; i++)
			{
				Assert.InRange(chunks[i].SpeechStartTimeOffset.Milliseconds, s_burstStartsMs[i], s_burstStartsMs[i] + ToleranceMs);
				Assert.InRange(chunks[i].Length.Milliseconds, BurstLengthMs - ToleranceMs, BurstLengthMs + ToleranceMs);
			}
			Assert.Equal(recorder.Position, chunks[2].EndTimeOffset);
			recorder.Dispose();
		}
	}
}
