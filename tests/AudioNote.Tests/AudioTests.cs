/*
 * Tests of recording from a microphone fed by a generated WAV file of three tone bursts, and of
 * playing documents back. MakeMicWav writes the test signal from the shared constants.
 * NewRecorderOnMicrophone points ZENREZA_MIC_WAV at that file before a recorder is constructed,
 * and Dispose clears the variable after each test. ReadSamples pulls the PCM samples out of a WAV
 * file, and ToneRuns finds the bursts in them. The tests use these to compare what was recorded,
 * paused, coloured, played, sought or saved against the known burst times. Waiting on the recorder
 * and player goes through Pump.
 */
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

using static AudioNote.Tests.TestHelpers;

namespace AudioNote.Tests
{
	/// <summary>
	/// Recording from the microphone stand-in (a WAV file named by ZENREZA_MIC_WAV, a process-wide setting: so these
	/// tests run one at a time, in one collection) and playing documents through the native audio library stand-in.
	/// </summary>
	[Collection("Microphone")]
	public class AudioTests : IDisposable
	{
		/// <summary>
		/// The signal is 4800 ms of 16 kHz mono with 600 ms bursts starting at 500, 2000 and 3500
		/// ms. Chunk timings may be off by up to 60 ms.
		/// </summary>
		const int Rate = 16000;
		const int MicLengthMs = 4800;
		const int BurstLengthMs = 600;
		static readonly int[] s_burstStartsMs = { 500, 2000, 3500 };
		const int ToleranceMs = 60;

		/// <summary>
		/// After each test the microphone gives silence again.
		/// </summary>
		public void Dispose()
		{
			// xUnit calls Dispose after each test, so the variable never carries over to the next
			// recorder.
			UnsetEnv("ZENREZA_MIC_WAV");
		}

		/// <summary>
		/// Writes a 16 kHz mono PCM WAV: three 1 kHz tone bursts with silence between them.
		/// </summary>
		static string MakeMicWav()
		{
			// 16000 × 4800 / 1000 = 76800 samples, all silent until the bursts are written in.
			short[] samples = new short[Rate * MicLengthMs / 1000];
			foreach (int startMs in s_burstStartsMs)
			{
				for (int i = 0; i < Rate * BurstLengthMs / 1000; i++)
				{
					// A burst starting at 2000 ms begins at sample 32000. The tone has amplitude
					// 10000, and at 1 kHz on a 16 kHz rate it repeats every 16 samples. The last
					// burst ends at 4100 ms, inside the buffer.
					samples[Rate * startMs / 1000 + i] = (short)(10000 * Math.Sin(2 * Math.PI * 1000 * i / Rate));
				}
			}
			return WriteMicWav(samples, Rate);
		}

		static short[] ReadSamples(string wavPath)
		{
			byte[] data = File.ReadAllBytes(wavPath);
			// Position 12 is past the RIFF id, RIFF size and WAVE tag. Each sub-chunk is skipped
			// using its 4-byte size until the data chunk is reached.
			int pos = 12;
			while (System.Text.Encoding.ASCII.GetString(data, pos, 4) != "data")
			{
				pos += 8 + BitConverter.ToInt32(data, pos + 4);
			}
			// The declared data size is capped at the bytes that follow the header, so a size
			// larger than the file does not read past its end.
			int length = Math.Min(BitConverter.ToInt32(data, pos + 4), data.Length - pos - 8);
			// Samples are 16-bit, two bytes each, copied in the host's byte order.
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
				// The threshold of 1000 sits well below the 10000 amplitude. Samples near zero
				// crossings fall under it, so gaps of up to Rate/10 = 1600 samples (100 ms) stay
				// within one run.
				if (Math.Abs((int)samples[i]) > 1000)
				{
					if (start < 0 || i - last > Rate / 10)
					{
						if (start >= 0)
						{
							// Start and length are converted from samples to ms. Length is
							// measured to the last loud sample, so a 600 ms burst reads as
							// slightly under 600.
							runs.Add((start * 1000 / Rate, (last - start) * 1000 / Rate));
						}
						start = i;
					}
					last = i;
				}
			}
			// Closes the run that is still open at the end of the samples.
			if (start >= 0)
			{
				runs.Add((start * 1000 / Rate, (last - start) * 1000 / Rate));
			}
			return runs;
		}

		static AudioRecorder NewRecorderOnMicrophone(out string micPath)
		{
			micPath = MakeMicWav();
			// The variable must be set before the recorder is created.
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
			// Recording continues 200 ms past the end of the file, so the recording runs on after
			// the input ends.
			Pump(() => recorder.Position.Milliseconds >= MicLengthMs + 200);
			recorder.Stop();

			Assert.Equal(RecordingState.STOPPED, recorder.State);
			short[] input = ReadSamples(mic);
			short[] recorded = ReadSamples(store.TempFilePath);
			// The file's length in ms must agree with the recorder's Position to within 2 ms.
			Assert.InRange(recorded.Length * 1000 / Rate, recorder.Position.Milliseconds - 2, recorder.Position.Milliseconds + 2);
			// The input appears unchanged at the start of the recording, and every sample after it
			// is zero.
			Assert.Equal(input, recorded.Take(input.Length));
			Assert.All(recorded.Skip(input.Length), s => Assert.Equal(0, s));
			Assert.Equal(3, chunks.Count);
			for (int i = 0; i < 3; i++)
			{
				// Each chunk's speech must start within 60 ms after its burst and last 600 ± 60
				// ms.
				Assert.InRange(chunks[i].SpeechStartTimeOffset.Milliseconds, s_burstStartsMs[i], s_burstStartsMs[i] + ToleranceMs);
				Assert.InRange(chunks[i].Length.Milliseconds, BurstLengthMs - ToleranceMs, BurstLengthMs + ToleranceMs);
			}
			// The last chunk ends at the stop position, so the trailing silence belongs to it.
			Assert.Equal(recorder.Position, chunks[2].EndTimeOffset);
			recorder.Dispose();
		}

		[Fact]
		public void Recorder_PausedOverTheSecondBurst_LeavesThePausedPartOut()
		{
			AudioRecorder recorder = NewRecorderOnMicrophone(out string mic);
			var store = EmbeddedAudioStore.CreateEmptyTempFile("rec.wav", AudioFormat.WAV);
			var chunks = new List<Chunk>();
			recorder.AddChunk += (s, e) => chunks.Add(e.Chunk);

			recorder.Start(store, Rate, 1, 0);
			var clock = Stopwatch.StartNew();
			// The pause starts at about 1600 ms, after the first burst (500–1100), and ends at
			// about 2900 ms. The whole second burst (2000–2600) falls inside it.
			Pump(() => clock.ElapsedMilliseconds >= 1600);
			recorder.Pause();
			long pausedAt = clock.ElapsedMilliseconds;
			Pump(() => clock.ElapsedMilliseconds >= 2900);
			recorder.Resume();
			long resumedAt = clock.ElapsedMilliseconds;
			Pump(() => clock.ElapsedMilliseconds >= MicLengthMs + 200);
			recorder.Stop();

			short[] recorded = ReadSamples(store.TempFilePath);
			var runs = ToneRuns(recorded);
			Assert.Equal(2, runs.Count);
			// Nothing before the first burst was paused, so it starts at 500 ± 2 ms.
			Assert.InRange(runs[0].StartMs, s_burstStartsMs[0] - 2, s_burstStartsMs[0] + 2);
			// The microphone file keeps advancing during the pause, so the third burst shows up
			// earlier in the recording by the paused time. A 1300 ms pause puts it at about 2200
			// ms.
			int pausedMs = s_burstStartsMs[2] - runs[1].StartMs;
			Assert.InRange(pausedMs, resumedAt - pausedAt - ToleranceMs, resumedAt - pausedAt + ToleranceMs);
			Assert.InRange(recorded.Length * 1000 / Rate, recorder.Position.Milliseconds - 2, recorder.Position.Milliseconds + 2);
			// Only the two bursts that were recorded become non-silence chunks.
			Assert.Equal(2, chunks.Count(c => !c.IsSilenceChunk));
			recorder.Dispose();
		}

		[Fact]
		public void RecordController_ColourSetWhileRecording_ColoursTheNextChunkOfTheSectionWithUndo()
		{
			AudioRecorder recorder = NewRecorderOnMicrophone(out string mic);
			var store = EmbeddedAudioStore.CreateEmptyTempFile("rec.wav", AudioFormat.WAV);
			var doc = new Document();
			var history = new UndoHistory(doc);
			var controller = new AudioRecordController(recorder, doc, history);

			controller.Start(store, Rate, 1, 0);
			Assert.Equal(RecordingState.RECORDING, controller.State);
			Pump(() => recorder.Position.Milliseconds >= 1300);
			// The colour is set at 1300 ms, between the end of the first burst (1100) and the
			// start of the second (2000). Only the first of the three chunks is expected to be
			// red.
			controller.SetCurrentColour(Color.Red);
			Pump(() => recorder.Position.Milliseconds >= MicLengthMs + 200);
			controller.Stop();

			Assert.Equal(RecordingState.STOPPED, controller.State);
			Assert.Single(doc.Sections);
			Section section = doc.Sections[0];
			Assert.Equal(new[] { Color.Red.ToArgb(), 0, 0 },
				section.Chunks.Select(c => c.IsDefaultColour ? 0 : c.OptColour.Colour.ToArgb()).ToArray());
			Assert.All(section.Chunks, c => Assert.Same(store, c.AudioSegment.AudioStore));

			// The first undo reverts only the colour, keeping the 3 chunks. The second removes the
			// recorded chunks, and redo restores them.
			history.Undo();
			Assert.Equal(3, section.Chunks.Count);
			Assert.True(section.Chunks.All(c => c.IsDefaultColour));
			history.Undo();
			Assert.Empty(doc.AllChunks);
			history.Redo();
			Assert.Equal(3, doc.AllChunks.Count);
			controller.Dispose();
			recorder.Dispose();
		}

		/// <summary>
		/// A document of two chunks of the microphone file (the first and second bursts), 2 s in all.
		/// </summary>
		static Document TwoChunkDocument()
		{
			var store = new ExtFileAudioStore(MakeMicWav());
			var section = new Section();
			// Segments start at 0 and 1600 ms and are 1000 ms each. Speech runs from 400 ms into
			// each segment, so it covers the 500 and 2000 ms bursts, for 2000 ms of document in
			// total.
			foreach (int startMs in new[] { 0, 1600 })
			{
				var segment = new AudioSegmentRef(store, TimeUnit.FromMilliseconds(startMs), TimeUnit.FromMilliseconds(1000));
				section.Chunks.Add(new Chunk(segment, TimeUnit.FromMilliseconds(400), TimeUnit.FromMilliseconds(600), TimeUnit.Zero));
			}
			var doc = new Document();
			doc.Sections.Add(section);
			return doc;
		}

		[Fact]
		public void DocumentPlayer_PlaysTheChunks_PositionAdvancesToTheEnd()
		{
			Document doc = TwoChunkDocument();
			var player = new DocumentPlayer(doc);
			var positions = new List<int>();
			player.PositionUpdated += (s, e) => positions.Add(player.Position.Milliseconds);

			var clock = Stopwatch.StartNew();
			player.Play();
			Assert.Equal(PlaybackState.PLAYING, player.State);
			Pump(() => player.State == PlaybackState.STOPPED);

			// Playback must take 2 to 3 s of wall time. The positions must end at 2000, pass
			// through both chunks and never go backwards.
			Assert.InRange(clock.ElapsedMilliseconds, 2000, 3000);
			Assert.Equal(2000, positions.Last());
			Assert.Contains(positions, p => p > 0 && p < 1000);
			Assert.Contains(positions, p => p > 1000 && p < 2000);
			Assert.Equal(positions.OrderBy(p => p), positions);
			player.Dispose();
		}

		[Fact]
		public void DocumentPlayer_SeekWhilePlaying_RestartsFromTheNewPosition()
		{
			Document doc = TwoChunkDocument();
			var player = new DocumentPlayer(doc);
			var positions = new List<int>();
			player.PositionUpdated += (s, e) => positions.Add(player.Position.Milliseconds);

			player.Play();
			Pump(() => player.Position.Milliseconds >= 200);
			var clock = Stopwatch.StartNew();
			player.Seek(TimeUnit.FromMilliseconds(1500));
			// Positions are cleared after the seek so that only updates from the new position
			// count. About 500 ms of the document remains.
			positions.Clear();
			Pump(() => player.State == PlaybackState.STOPPED);

			Assert.InRange(clock.ElapsedMilliseconds, 500 - ToleranceMs, 1500);
			Assert.All(positions, p => Assert.InRange(p, 1500, 2000));
			Assert.Equal(2000, positions.Last());
			player.Dispose();
		}

		[Fact]
		public void AudioPlayer_UnreadableInputFile_ErrorIsAnAudioExceptionWithTheLibrarysCode()
		{
			// A unique temporary path holding text, which the audio library cannot read as a WAV
			// file.
			string path = Path.Combine(Path.GetTempPath(), "an-bad-" + Guid.NewGuid().ToString("N") + ".wav");
			File.WriteAllText(path, "not a wave file");
			var player = new AudioPlayer();
			Exception error = null;
			player.ErrorOccurred += (s, e) => error = e.Exception;

			player.AddSegment(new AudioSegmentRef(new ExtFileAudioStore(path), TimeUnit.Zero, TimeUnit.FromMilliseconds(1000)));
			// The failure arrives through ErrorOccurred, not as a thrown exception, and the player
			// stays STOPPED. The file error carries the path and wraps the library's error code.
			player.Play();

			Assert.Equal(PlaybackState.STOPPED, player.State);
			var fileError = Assert.IsType<AudioFileException>(error);
			Assert.Equal(path, fileError.FilePath);
			var audioError = Assert.IsType<AudioException>(fileError.InnerException);
			Assert.Equal(AudioLibError.ANT_ERR_UNSUPPORTED_FORMAT, audioError.ErrorCode);
			player.Dispose();
		}

		[Fact]
		public void Recorder_MicrophoneInputMissing_AudioExceptionWithTheInputDeviceError()
		{
			// The variable names a file that does not exist.
			SetEnv("ZENREZA_MIC_WAV", Path.Combine(Path.GetTempPath(), "an-missing-" + Guid.NewGuid().ToString("N") + ".wav"), 1);
			var recorder = new AudioRecorder();
			var store = EmbeddedAudioStore.CreateEmptyTempFile("rec.wav", AudioFormat.WAV);

			// Start throws an AudioException that wraps the library's input-device error, and the
			// recorder stays STOPPED.
			var error = Assert.Throws<AudioException>(() => recorder.Start(store, Rate, 1, 0));

			Assert.Equal(AudioLibError.ANT_ERR_INPUT_DEVICE_ERROR, Assert.IsType<AudioException>(error.InnerException).ErrorCode);
			Assert.Equal(RecordingState.STOPPED, recorder.State);
			recorder.Dispose();
		}

		[Fact]
		public void SaveWithEmbeddedAudio_CompactsToTheUsedAudio_AndTheReopenedDocumentPlaysIt()
		{
			string mic = MakeMicWav();
			string temp = EmbeddedAudioStore.GetTemporaryFileName(AudioFormat.WAV);
			// The microphone file is copied to a temporary name and then wrapped as the embedded
			// store's file.
			File.Copy(mic, temp, true);
			var store = EmbeddedAudioStore.FromTemporaryFile("rec.wav", temp, AudioFormat.WAV);
			var doc = new Document();
			doc.Sections.Add(new Section());
			// The chunks use 0–1600 and 3200–4800 ms, the first and last thirds of the file. The
			// middle third is not used by any chunk.
			foreach (int startMs in new[] { 0, 3200 })
			{
				var segment = new AudioSegmentRef(store, TimeUnit.FromMilliseconds(startMs), TimeUnit.FromMilliseconds(1600));
				doc.Sections[0].Chunks.Add(new Chunk(segment, TimeUnit.FromMilliseconds(300), TimeUnit.FromMilliseconds(600), TimeUnit.FromMilliseconds(700)));
			}
			string path = Path.Combine(Path.GetTempPath(), "an-audio-" + Guid.NewGuid().ToString("N") + mRANFileFormat.Format.Extension);

			WriteDocument(doc, path);
			var read = new Document();
			using (DocumentFileBase file = DocumentIO.OpenDocumentFile(path))
			{
				// BeginReadDocument may return no operation. When it returns one, the operation
				// runs synchronously before EndReadDocument fills the document.
				IProgressiveOperation op = file.BeginReadDocument();
				if (op != null)
					op.StartSync();
				file.EndReadDocument(read);

				var readStore = Assert.IsType<EmbeddedAudioStore>(read.AllChunks[0].AudioSegment.AudioStore);
				// The reopened document's store has a temporary file of its own.
				Assert.NotEqual(temp, readStore.TempFilePath);
				short[] input = ReadSamples(mic);
				// A third is 76800 / 3 = 25600 samples, or 1600 ms. The saved audio is the first
				// third followed by the last third, and the chunk offsets are rebased to 0 and
				// 1600.
				int third = input.Length / 3;
				Assert.Equal(input.Take(third).Concat(input.Skip(2 * third)), ReadSamples(readStore.TempFilePath));
				Assert.Equal(new[] { 0, 1600 }, read.AllChunks.Select(c => c.AudioSegment.Offset.Milliseconds));

				var player = new DocumentPlayer(read);
				var positions = new List<int>();
				player.PositionUpdated += (s, e) => positions.Add(player.Position.Milliseconds);
				player.Play();
				Pump(() => player.State == PlaybackState.STOPPED);
				// Once playback has ended, no segment is current. The positions pass through the
				// second chunk and end at 3200, which is 2 × 1600 ms.
				Assert.Null(player.AudioPlayer.CurrentSegment);
				Assert.Contains(positions, p => p > 1600 && p < 3200);
				Assert.Equal(3200, positions.Last());
				player.Dispose();
			}
		}
	}
}
