/*
 * Stand-in for the maker's native audio library ZenrezaAudioLib.so, which
 * AudioProcessNativeMethods (src/IO/AudioProcess.cs) loads.
 * Only the entry points the app calls are here, each doing its work plainly.
 *
 * Formats: WAV and Ogg Opus. PCM 16-bit, PCM 8-bit and mu-law are read; PCM 16-bit
 * and mu-law (bitrate flag 7) are written; any WAV encoding is copied as it is in
 * copy mode. Ogg Opus is handed on to Debian's codec libraries: libopusfile decodes
 * it (to 16-bit PCM at 48 kHz) wherever audio is read, libopusenc encodes it (CBR at
 * the bitrate given, kept in a BITRATE tag); its copy mode decodes and encodes again
 * at the input's bitrate. Other compressed formats (MP3, M4A, AAC, OGG, ...) answer
 * ANT_ERR_UNSUPPORTED_FORMAT (-10).
 *
 * Devices: the microphone reads the WAV file named by the environment variable
 * ZENREZA_MIC_WAV at real-time pace (silence without one, and after its end);
 * the speaker plays nothing: playback advances the play position by the clock
 * at the set speed.
 *
 * Each handle's job runs in its own thread after AudioProcess_Start and calls
 * the stopped callback once when it ends. Strings are wchar_t* (UTF-32 here).
 * Left out, as nothing calls them: OpenOutputFileWithOffset, CheckFormatSupport,
 * Connect/DisconnectQuickTime, GetPeak, GetStatus, IsMP3FileVBR, SetImageData,
 * SetKnownAlignment, AlignFromMfcc, GetAlignmentProgress/Results, SetLogDelegate.
 */
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <wchar.h>

#include <opusenc.h>
#include <opusfile.h>

#define EXPORT __attribute__((visibility("default")))

/* AudioLibError values (src/IO/AudioLib.cs) */
#define ERR_OK 0
#define ERR_INVALID_HANDLE -2
#define ERR_CREATING_WAV -6
#define ERR_INVALID_PTR -7
#define ERR_OPENING_FILE -8
#define ERR_UNSUPPORTED_FORMAT -10
#define ERR_THREAD_CREATION_FAILED -14
#define ERR_WRITING_FILE -16
#define ERR_INVALID_RANGE -17
#define ERR_READING_FILE -19
#define ERR_FILE_CLOSED -25
#define ERR_OPERATION_RUNNING -28
#define ERR_INPUT_DEVICE_ERROR -30
#define ERR_UNSUPPORTED_ENCODING_PROFILE -34
#define ERR_INCOMPATIBLE_COPY -46
#define ERR_DEVICE_UNAVAILABLE -49
#define ERR_OPERATION_NOT_RUNNING -54
#define ERR_NO_FILE -76
#define ERR_INVALID_TEMP_DIR_PATH -77
#define ERR_INVALID_LOCAL_DATA_DIR_PATH -78

/* AudioLibFormat, AudioOutputBitrateFlag, AntMediaSupport, AudioLibState, AudioLibRecFeatures */
#define FMT_WAV 0
#define FMT_OPUS 8
#define FMT_UNKNOWN 255
#define FLAG_ADPCM 2
#define FLAG_ALAW 6
#define FLAG_MULAW 7
#define FLAG_IMA_ADPCM 17
#define SUPPORT_SUPPORTED 0
#define SUPPORT_CONVERSION 2
#define SUPPORT_UNSUPPORTED 3
#define STATE_STOPPED 0
#define STATE_PROCESSING 1
#define STATE_PLAYING 2
#define FEATURE_VOLUME 1u
#define FEATURE_MULTI_DEVICES 2u

#define TAG_PCM 1
#define TAG_MULAW 7
#define TAG_EXTENSIBLE 0xFFFE
/* not a WAV tag: Ogg Opus, decoded by opusfile */
#define TAG_OPUS 0x4F50
#define OPUS_RATE 48000
#define MAX_CH 8
#define BLOCK_FRAMES 4096
#define TICK_NS 10000000L
#define MIC_ID 1
#define DEFAULT_RATE 44100
/* Speech detection: 10 ms frames; speech starts after 30 ms above the threshold, ends after 300 ms below. */
#define CHUNK_FRAME_MS 10
#define SPEECH_START_FRAMES 3
#define SPEECH_END_FRAMES 30

enum JobKind { JOB_RECORD, JOB_PLAY, JOB_PROCESS };

typedef void (*StoppedCallback)(void *hSender);

typedef struct
{
	int tag, ch, rate, bits, block, bitrate;
} WavFmt;

typedef struct
{
	FILE *f;
	OggOpusFile *of;
	unsigned char *ogg;
	WavFmt fmt;
	uint64_t dataOff, dataLen, frames, sizePos, factPos, riffEnd, fileEnd;
	int truncated;
} WavIn;

typedef struct
{
	double step, t;
	float prev[MAX_CH];
	int primed;
} Resampler;

typedef struct
{
	FILE *f;
	OggOpusEnc *enc;
	WavFmt fmt;
	int reqRate, reqCh, flag, ready, opus;
	long hdrLen;
	uint64_t dataLen;
	Resampler rs;
} WavOut;

typedef struct
{
	int frameLen, n, inSpeech, loud, quiet;
	double sum, frameStartMs, markMs, threshold;
} Chunker;

typedef struct Handle
{
	struct Handle *next;
	pthread_mutex_t lock;
	pthread_t thread;
	int threadLive, running, stop, paused, kind;
	StoppedCallback stopped;
	char *tempDir, *dataDir, *meta[3];
	int copyMode, playback, chunking, chunkSize, peak, mfcc, agc, rawStreams, fastConversion;
	int cancel, suppression, gainNormalization, brighten, thin, highCut, mono, highPass, voice;
	float sensitivity, speed, gain;
	int *silStart, *silEnd, silCount;
	WavIn in, mic;
	int inOpen, micOpen;
	WavOut out[2];
	int outOpen[2];
	int ivStart, ivEnd, startCount, actStart, actEnd, level;
	uint64_t jobFrom, jobTo;
	double playPos, recMs;
	int *events, evCount, evCap;
	Chunker ck;
} Handle;

static pthread_mutex_t g_handlesLock = PTHREAD_MUTEX_INITIALIZER;
static Handle *g_handles;

/* ---- helpers ---- */

static Handle *Get(void *p)
{
	Handle *h;
	pthread_mutex_lock(&g_handlesLock);
	for (h = g_handles; h != NULL && h != p; h = h->next)
	{
	}
	pthread_mutex_unlock(&g_handlesLock);
	return h;
}

static char *ToUtf8(const wchar_t *w)
{
	if (w == NULL)
	{
		return NULL;
	}
	size_t n = wcslen(w);
	char *s = malloc(n * 4 + 1), *p = s;
	for (size_t i = 0; i < n; i++)
	{
		uint32_t c = (uint32_t)w[i];
		if (c < 0x80)
		{
			*p++ = (char)c;
		}
		else if (c < 0x800)
		{
			*p++ = (char)(0xC0 | (c >> 6));
			*p++ = (char)(0x80 | (c & 0x3F));
		}
		else if (c < 0x10000)
		{
			*p++ = (char)(0xE0 | (c >> 12));
			*p++ = (char)(0x80 | ((c >> 6) & 0x3F));
			*p++ = (char)(0x80 | (c & 0x3F));
		}
		else
		{
			*p++ = (char)(0xF0 | (c >> 18));
			*p++ = (char)(0x80 | ((c >> 12) & 0x3F));
			*p++ = (char)(0x80 | ((c >> 6) & 0x3F));
			*p++ = (char)(0x80 | (c & 0x3F));
		}
	}
	*p = 0;
	return s;
}

static FILE *OpenW(const wchar_t *path, const char *mode)
{
	char *s = ToUtf8(path);
	FILE *f = s != NULL ? fopen(s, mode) : NULL;
	free(s);
	return f;
}

static double NowMs(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return ts.tv_sec * 1000.0 + ts.tv_nsec / 1e6;
}

static void Tick(void)
{
	struct timespec ts = { 0, TICK_NS };
	nanosleep(&ts, NULL);
}

static uint32_t Rd32(const uint8_t *b)
{
	return b[0] | (b[1] << 8) | (b[2] << 16) | ((uint32_t)b[3] << 24);
}

static uint16_t Rd16(const uint8_t *b)
{
	return (uint16_t)(b[0] | (b[1] << 8));
}

static void Wr32(uint8_t *b, uint32_t v)
{
	b[0] = v & 0xFF;
	b[1] = (v >> 8) & 0xFF;
	b[2] = (v >> 16) & 0xFF;
	b[3] = v >> 24;
}

static void Wr16(uint8_t *b, uint16_t v)
{
	b[0] = v & 0xFF;
	b[1] = v >> 8;
}

static int FramesToMs(uint64_t frames, int rate)
{
	return (int)((frames * 1000 + rate / 2) / rate);
}

static uint64_t MsToFrames(int ms, int rate)
{
	return ((uint64_t)ms * rate + 500) / 1000;
}

/* ---- G.711 mu-law ---- */

static int16_t MulawDecode(uint8_t u)
{
	u = ~u;
	int t = (((u & 0x0F) << 3) + 0x84) << ((u & 0x70) >> 4);
	return (int16_t)((u & 0x80) ? (0x84 - t) : (t - 0x84));
}

static uint8_t MulawEncode(int16_t s)
{
	int sign = 0, v = s, exp = 7;
	if (v < 0)
	{
		v = -v;
		sign = 0x80;
	}
	if (v > 32635)
	{
		v = 32635;
	}
	v += 0x84;
	while (exp > 0 && (v & (0x4000 >> (7 - exp))) == 0)
	{
		exp--;
	}
	return (uint8_t)~(sign | (exp << 4) | ((v >> (exp + 3)) & 0x0F));
}

/* ---- WAV reading ---- */

static int Decodable(const WavFmt *f)
{
	return ((f->tag == TAG_PCM && (f->bits == 16 || f->bits == 8)) || (f->tag == TAG_MULAW && f->bits == 8)
		|| f->tag == TAG_OPUS) && f->block == f->ch * f->bits / 8;
}

/* Parses the WAV that lies in [start, end) of f (end 0: to the end of the file). */
static int ParseWav(FILE *f, uint64_t start, uint64_t end, WavIn *w)
{
	uint8_t b[40];
	int haveFmt = 0;
	memset(w, 0, sizeof(*w));
	if (fseeko(f, 0, SEEK_END) != 0)
	{
		return ERR_READING_FILE;
	}
	uint64_t size = (uint64_t)ftello(f);
	if (end == 0 || end > size)
	{
		end = size;
	}
	if (fseeko(f, (off_t)start, SEEK_SET) != 0 || fread(b, 1, 12, f) != 12 || memcmp(b, "RIFF", 4) != 0 || memcmp(b + 8, "WAVE", 4) != 0)
	{
		return ERR_UNSUPPORTED_FORMAT;
	}
	w->riffEnd = start + 8 + Rd32(b + 4);
	w->fileEnd = end;
	uint64_t pos = start + 12;
	while (pos + 8 <= end)
	{
		if (fseeko(f, (off_t)pos, SEEK_SET) != 0 || fread(b, 1, 8, f) != 8)
		{
			return ERR_READING_FILE;
		}
		uint64_t len = Rd32(b + 4);
		if (memcmp(b, "fmt ", 4) == 0)
		{
			size_t n = len < sizeof(b) ? (size_t)len : sizeof(b);
			if (n < 16 || fread(b, 1, n, f) != n)
			{
				return ERR_READING_FILE;
			}
			w->fmt.tag = Rd16(b);
			w->fmt.ch = Rd16(b + 2);
			w->fmt.rate = (int)Rd32(b + 4);
			w->fmt.block = Rd16(b + 12);
			w->fmt.bits = Rd16(b + 14);
			if (w->fmt.tag == TAG_EXTENSIBLE && n >= 26)
			{
				w->fmt.tag = Rd16(b + 24);
			}
			if (w->fmt.ch < 1 || w->fmt.ch > MAX_CH || w->fmt.rate <= 0 || w->fmt.block <= 0 || w->fmt.block > MAX_CH * 4)
			{
				return ERR_READING_FILE;
			}
			haveFmt = 1;
		}
		else if (memcmp(b, "fact", 4) == 0)
		{
			w->factPos = pos + 8;
		}
		else if (memcmp(b, "data", 4) == 0)
		{
			if (!haveFmt)
			{
				return ERR_READING_FILE;
			}
			w->sizePos = pos + 4;
			w->dataOff = pos + 8;
			if (len == 0 || len > end - w->dataOff)
			{
				/* the writer never closed the file: the data runs to the end */
				len = end - w->dataOff;
				w->truncated = 1;
			}
			w->dataLen = len - len % w->fmt.block;
			w->frames = w->dataLen / w->fmt.block;
			w->f = f;
			return ERR_OK;
		}
		pos += 8 + len + (len & 1);
	}
	return ERR_READING_FILE;
}

/* Opens the Ogg Opus stream in [start, end) of f (end 0: to the end of the file), read into memory, with opusfile. */
static int ParseOpus(FILE *f, uint64_t start, uint64_t end, WavIn *w)
{
	memset(w, 0, sizeof(*w));
	if (fseeko(f, 0, SEEK_END) != 0)
	{
		return ERR_READING_FILE;
	}
	uint64_t size = (uint64_t)ftello(f);
	size_t len = (size_t)((end == 0 || end > size ? size : end) - start);
	w->ogg = malloc(len + 1);
	if (fseeko(f, (off_t)start, SEEK_SET) != 0 || fread(w->ogg, 1, len, f) != len
		|| (w->of = op_open_memory(w->ogg, len, NULL)) == NULL || op_channel_count(w->of, -1) > MAX_CH)
	{
		return ERR_UNSUPPORTED_FORMAT;
	}
	const char *bitrate = opus_tags_query(op_tags(w->of, -1), "BITRATE", 0);
	WavFmt fmt = { TAG_OPUS, op_channel_count(w->of, -1), OPUS_RATE, 16, 2 * op_channel_count(w->of, -1),
		bitrate != NULL ? atoi(bitrate) : op_bitrate(w->of, -1) };
	w->fmt = fmt;
	w->frames = op_pcm_total(w->of, -1) > 0 ? (uint64_t)op_pcm_total(w->of, -1) : 0;
	w->f = f;
	return ERR_OK;
}

static void CloseWav(WavIn *w);

static int OpenWav(const wchar_t *path, uint64_t start, uint64_t end, int format, WavIn *w)
{
	if (format != FMT_WAV && format != FMT_UNKNOWN && format != FMT_OPUS)
	{
		return ERR_UNSUPPORTED_FORMAT;
	}
	FILE *f = OpenW(path, "rb");
	if (f == NULL)
	{
		return ERR_OPENING_FILE;
	}
	int err = format == FMT_OPUS ? ParseOpus(f, start, end, w) : ParseWav(f, start, end, w);
	if (err != ERR_OK)
	{
		CloseWav(w);
		fclose(f);
	}
	return err;
}

static void CloseWav(WavIn *w)
{
	if (w->f != NULL)
	{
		fclose(w->f);
	}
	if (w->of != NULL)
	{
		op_free(w->of);
	}
	free(w->ogg);
	w->f = NULL;
	w->of = NULL;
	w->ogg = NULL;
}

/* Reads n frames from frame index `frame` as 16-bit samples; returns the frames read. */
static int ReadFrames(WavIn *w, uint64_t frame, int n, int16_t *dst)
{
	uint8_t raw[BLOCK_FRAMES * MAX_CH * 2];
	if (frame >= w->frames)
	{
		return 0;
	}
	if ((uint64_t)n > w->frames - frame)
	{
		n = (int)(w->frames - frame);
	}
	if (w->of != NULL)
	{
		int got = 0, r;
		if (op_pcm_tell(w->of) != (ogg_int64_t)frame && op_pcm_seek(w->of, (ogg_int64_t)frame) != 0)
		{
			return 0;
		}
		while (got < n && (r = op_read(w->of, dst + got * w->fmt.ch, (n - got) * w->fmt.ch, NULL)) > 0)
		{
			got += r;
		}
		return got;
	}
	if (fseeko(w->f, (off_t)(w->dataOff + frame * w->fmt.block), SEEK_SET) != 0)
	{
		return 0;
	}
	n = (int)fread(raw, w->fmt.block, (size_t)n, w->f);
	int count = n * w->fmt.ch;
	for (int i = 0; i < count; i++)
	{
		if (w->fmt.tag == TAG_MULAW)
		{
			dst[i] = MulawDecode(raw[i]);
		}
		else if (w->fmt.bits == 8)
		{
			dst[i] = (int16_t)((raw[i] - 128) << 8);
		}
		else
		{
			dst[i] = (int16_t)Rd16(raw + i * 2);
		}
	}
	return n;
}

/* ---- WAV writing ---- */

static int OpenOut(Handle *h, int which, const wchar_t *path, int format, int rate, int ch, int flag)
{
	WavOut *o = &h->out[which];
	if (format != FMT_WAV && format != FMT_OPUS)
	{
		return ERR_UNSUPPORTED_FORMAT;
	}
	if (!h->copyMode && (flag == FLAG_ADPCM || flag == FLAG_ALAW || flag == FLAG_IMA_ADPCM))
	{
		return ERR_UNSUPPORTED_ENCODING_PROFILE;
	}
	if (rate < 0 || ch < 0 || ch > MAX_CH)
	{
		return ERR_INVALID_RANGE;
	}
	FILE *f = OpenW(path, "w+b");
	if (f == NULL)
	{
		return ERR_CREATING_WAV;
	}
	memset(o, 0, sizeof(*o));
	o->f = f;
	o->reqRate = rate;
	o->reqCh = ch;
	o->flag = flag;
	o->opus = format == FMT_OPUS;
	h->outOpen[which] = 1;
	return ERR_OK;
}

static int OpusWrite(void *f, const unsigned char *data, opus_int32 len)
{
	return fwrite(data, 1, (size_t)len, f) != (size_t)len;
}

/* The file is closed by CloseOut. */
static int OpusClose(void *f)
{
	return 0;
}

/* Starts libopusenc's Ogg Opus encoder on the output's file: CBR at the format's bitrate, kept in a BITRATE tag. */
static int StartOpus(WavOut *o)
{
	static const OpusEncCallbacks cb = { OpusWrite, OpusClose };
	char bitrate[16];
	int err;
	OggOpusComments *tags = ope_comments_create();
	snprintf(bitrate, sizeof(bitrate), "%d", o->fmt.bitrate);
	ope_comments_add(tags, "BITRATE", bitrate);
	o->enc = ope_encoder_create_callbacks(&cb, o->f, tags, o->fmt.rate, o->fmt.ch, o->fmt.ch > 2, &err);
	ope_comments_destroy(tags);
	if (o->enc == NULL)
	{
		return ERR_UNSUPPORTED_ENCODING_PROFILE;
	}
	/* audio is encoded as it comes (not held back for decisions), so a killed recorder leaves all but its last page */
	ope_encoder_ctl(o->enc, OPE_SET_DECISION_DELAY(0));
	ope_encoder_ctl(o->enc, OPUS_SET_VBR(0));
	if (o->fmt.bitrate > 0 && ope_encoder_ctl(o->enc, OPUS_SET_BITRATE(o->fmt.bitrate)) != OPE_OK)
	{
		return ERR_UNSUPPORTED_ENCODING_PROFILE;
	}
	return ERR_OK;
}

static int WriteHeader(WavOut *o)
{
	uint8_t b[58];
	int pcm = o->fmt.tag == TAG_PCM;
	int fmtLen = pcm ? 16 : 18;
	o->hdrLen = pcm ? 44 : 58;
	memset(b, 0, sizeof(b));
	memcpy(b, "RIFF", 4);
	memcpy(b + 8, "WAVEfmt ", 8);
	Wr32(b + 16, (uint32_t)fmtLen);
	Wr16(b + 20, (uint16_t)o->fmt.tag);
	Wr16(b + 22, (uint16_t)o->fmt.ch);
	Wr32(b + 24, (uint32_t)o->fmt.rate);
	Wr32(b + 28, (uint32_t)(o->fmt.rate * o->fmt.block));
	Wr16(b + 32, (uint16_t)o->fmt.block);
	Wr16(b + 34, (uint16_t)o->fmt.bits);
	if (!pcm)
	{
		memcpy(b + 38, "fact", 4);
		Wr32(b + 42, 4);
	}
	memcpy(b + o->hdrLen - 8, "data", 4);
	if (fseeko(o->f, 0, SEEK_SET) != 0 || fwrite(b, 1, (size_t)o->hdrLen, o->f) != (size_t)o->hdrLen)
	{
		return ERR_WRITING_FILE;
	}
	return ERR_OK;
}

/* Fixes the output's format (from the input's when rate/channels are 0) and writes its header. */
static int SetUpOut(WavOut *o, const WavFmt *input, int copy)
{
	WavFmt f;
	if (copy)
	{
		f = *input;
		if ((o->reqRate != 0 && o->reqRate != f.rate) || (o->reqCh != 0 && o->reqCh != f.ch))
		{
			return ERR_INCOMPATIBLE_COPY;
		}
	}
	else
	{
		f.rate = o->reqRate != 0 ? o->reqRate : input->rate;
		f.ch = o->reqCh != 0 ? o->reqCh : input->ch;
		f.tag = o->flag == FLAG_MULAW ? TAG_MULAW : TAG_PCM;
		f.bits = f.tag == TAG_MULAW ? 8 : 16;
		f.block = f.ch * f.bits / 8;
	}
	f.bitrate = o->opus && o->flag > 0 ? o->flag : input->bitrate;
	if (o->ready)
	{
		if (copy && memcmp(&f, &o->fmt, sizeof(f)) != 0)
		{
			return ERR_INCOMPATIBLE_COPY;
		}
		return ERR_OK;
	}
	o->fmt = f;
	o->ready = 1;
	return o->opus ? StartOpus(o) : WriteHeader(o);
}

/* Writes the data bytes (for Ogg Opus: 16-bit PCM, encoded). */
static int WriteRaw(WavOut *o, const void *data, size_t len)
{
	if (o->enc != NULL ? ope_encoder_write(o->enc, data, (int)(len / (size_t)o->fmt.block)) != OPE_OK
		: fseeko(o->f, (off_t)(o->hdrLen + o->dataLen), SEEK_SET) != 0 || fwrite(data, 1, len, o->f) != len)
	{
		return ERR_WRITING_FILE;
	}
	o->dataLen += len;
	return ERR_OK;
}

/* Writes frames of rate/ch, converted plainly (channel mix, linear resampling) to the output's format. */
static int WriteFrames(WavOut *o, const int16_t *x, int n, int rate, int ch)
{
	uint8_t buf[BLOCK_FRAMES * 8 * MAX_CH];
	size_t len = 0;
	Resampler *r = &o->rs;
	int och = o->fmt.ch;
	r->step = (double)rate / o->fmt.rate;
	size_t most = ((size_t)(1.0 / r->step) + 2) * (size_t)och * 2;
	if (most > sizeof(buf))
	{
		return ERR_UNSUPPORTED_ENCODING_PROFILE;
	}
	for (int i = 0; i < n; i++)
	{
		float cur[MAX_CH];
		if (len + most > sizeof(buf))
		{
			if (WriteRaw(o, buf, len) != ERR_OK)
			{
				return ERR_WRITING_FILE;
			}
			len = 0;
		}
		for (int c = 0; c < och; c++)
		{
			if (och == 1 && ch > 1)
			{
				float sum = 0;
				for (int k = 0; k < ch; k++)
				{
					sum += x[i * ch + k];
				}
				cur[c] = sum / ch;
			}
			else
			{
				cur[c] = x[i * ch + c % ch];
			}
		}
		if (rate == o->fmt.rate || !r->primed)
		{
			memcpy(r->prev, cur, sizeof(cur));
			r->primed = 1;
			r->t = 0;
			if (rate != o->fmt.rate)
			{
				continue;
			}
		}
		/* emit the output frames that fall between the previous input frame and this one */
		while (rate == o->fmt.rate || r->t < 1.0)
		{
			for (int c = 0; c < och; c++)
			{
				float v = r->prev[c] + (cur[c] - r->prev[c]) * (float)r->t;
				int16_t s = (int16_t)(v > INT16_MAX ? INT16_MAX : v < INT16_MIN ? INT16_MIN : lrintf(v));
				if (o->fmt.tag == TAG_MULAW)
				{
					buf[len++] = MulawEncode(s);
				}
				else
				{
					Wr16(buf + len, (uint16_t)s);
					len += 2;
				}
			}
			if (rate == o->fmt.rate)
			{
				break;
			}
			r->t += r->step;
		}
		r->t -= 1.0;
		memcpy(r->prev, cur, sizeof(cur));
	}
	return len > 0 ? WriteRaw(o, buf, len) : ERR_OK;
}

static void WriteInfo(WavOut *o, char *const meta[3])
{
	static const char *ids[3] = { "IPRD", "IART", "INAM" };
	uint8_t b[8];
	uint32_t total = 4;
	for (int i = 0; i < 3; i++)
	{
		if (meta[i] != NULL && meta[i][0] != 0)
		{
			uint32_t n = (uint32_t)strlen(meta[i]) + 1;
			total += 8 + n + (n & 1);
		}
	}
	if (total == 4)
	{
		return;
	}
	memcpy(b, "LIST", 4);
	Wr32(b + 4, total);
	fwrite(b, 1, 8, o->f);
	fwrite("INFO", 1, 4, o->f);
	for (int i = 0; i < 3; i++)
	{
		if (meta[i] != NULL && meta[i][0] != 0)
		{
			uint32_t n = (uint32_t)strlen(meta[i]) + 1;
			memcpy(b, ids[i], 4);
			Wr32(b + 4, n);
			fwrite(b, 1, 8, o->f);
			fwrite(meta[i], 1, n, o->f);
			if (n & 1)
			{
				fputc(0, o->f);
			}
		}
	}
}

/* Finalises the header sizes and closes the output. */
static int CloseOut(Handle *h, int which)
{
	WavOut *o = &h->out[which];
	uint8_t b[4];
	int err = ERR_OK;
	if (!h->outOpen[which])
	{
		return ERR_FILE_CLOSED;
	}
	if (!o->ready)
	{
		WavFmt f = { TAG_PCM, o->reqCh != 0 ? o->reqCh : 1, o->reqRate != 0 ? o->reqRate : DEFAULT_RATE, 16, 0 };
		f.block = f.ch * 2;
		SetUpOut(o, &f, 0);
	}
	if (o->enc != NULL)
	{
		/* the encoder writes its last pages, which end the stream */
		err = ope_encoder_drain(o->enc) == OPE_OK ? ERR_OK : ERR_WRITING_FILE;
		ope_encoder_destroy(o->enc);
		o->enc = NULL;
		fclose(o->f);
		o->f = NULL;
		h->outOpen[which] = 0;
		return err;
	}
	fseeko(o->f, (off_t)(o->hdrLen + o->dataLen), SEEK_SET);
	if (o->dataLen & 1)
	{
		fputc(0, o->f);
	}
	if (which == 0)
	{
		WriteInfo(o, h->meta);
	}
	uint64_t end = (uint64_t)ftello(o->f);
	Wr32(b, (uint32_t)(end - 8));
	if (fseeko(o->f, 4, SEEK_SET) != 0 || fwrite(b, 1, 4, o->f) != 4)
	{
		err = ERR_WRITING_FILE;
	}
	Wr32(b, (uint32_t)o->dataLen);
	if (fseeko(o->f, o->hdrLen - 4, SEEK_SET) != 0 || fwrite(b, 1, 4, o->f) != 4)
	{
		err = ERR_WRITING_FILE;
	}
	if (o->fmt.tag != TAG_PCM)
	{
		Wr32(b, (uint32_t)(o->dataLen / o->fmt.block));
		if (fseeko(o->f, 46, SEEK_SET) != 0 || fwrite(b, 1, 4, o->f) != 4)
		{
			err = ERR_WRITING_FILE;
		}
	}
	if (fclose(o->f) != 0)
	{
		err = ERR_WRITING_FILE;
	}
	o->f = NULL;
	h->outOpen[which] = 0;
	return err;
}

/* ---- speech chunking from the signal's energy ---- */

static void PushEvent(Handle *h, double ms)
{
	if (h->evCount == h->evCap)
	{
		h->evCap = h->evCap ? h->evCap * 2 : 64;
		h->events = realloc(h->events, sizeof(int) * (size_t)h->evCap);
	}
	h->events[h->evCount++] = (int)lrint(ms);
}

static void ChunkerInit(Handle *h, int rate)
{
	Chunker *c = &h->ck;
	memset(c, 0, sizeof(*c));
	c->frameLen = rate * CHUNK_FRAME_MS / 1000;
	/* sensitivity 1 (most sensitive): -50 dBFS RMS; sensitivity 0: -30 dBFS */
	c->threshold = 32768.0 * pow(10.0, (-30.0 - 20.0 * h->sensitivity) / 20.0);
}

static void ChunkerStep(Handle *h, int loud)
{
	Chunker *c = &h->ck;
	if (!c->inSpeech)
	{
		if (!loud)
		{
			c->loud = 0;
		}
		else if (c->loud++ == 0)
		{
			c->markMs = c->frameStartMs;
		}
		if (c->loud >= SPEECH_START_FRAMES)
		{
			c->inSpeech = 1;
			c->quiet = 0;
			PushEvent(h, c->markMs);
		}
	}
	else
	{
		if (loud)
		{
			c->quiet = 0;
		}
		else if (c->quiet++ == 0)
		{
			c->markMs = c->frameStartMs;
		}
		if (c->quiet >= SPEECH_END_FRAMES)
		{
			c->inSpeech = 0;
			c->loud = 0;
			PushEvent(h, c->markMs);
		}
	}
}

static void ChunkerFeed(Handle *h, const int16_t *x, int n, int ch, double startMs, double msPerFrame)
{
	Chunker *c = &h->ck;
	if (!h->chunking || c->frameLen <= 0)
	{
		return;
	}
	for (int i = 0; i < n; i++)
	{
		double m = 0;
		for (int k = 0; k < ch; k++)
		{
			m += x[i * ch + k];
		}
		m /= ch;
		if (c->n == 0)
		{
			c->frameStartMs = startMs + i * msPerFrame;
		}
		c->sum += m * m;
		if (++c->n == c->frameLen)
		{
			ChunkerStep(h, sqrt(c->sum / c->n) > c->threshold);
			c->n = 0;
			c->sum = 0;
		}
	}
}

static void ChunkerFlush(Handle *h, double endMs)
{
	Chunker *c = &h->ck;
	if (h->chunking && c->inSpeech)
	{
		PushEvent(h, c->quiet > 0 ? c->markMs : endMs);
		c->inSpeech = 0;
	}
}

static int Peak(const int16_t *x, int count)
{
	int p = 0;
	for (int i = 0; i < count; i++)
	{
		int v = x[i] < 0 ? -x[i] : x[i];
		p = v > p ? v : p;
	}
	return p > INT16_MAX ? INT16_MAX : p;
}

/* ---- jobs ---- */

static int StopRequested(Handle *h)
{
	pthread_mutex_lock(&h->lock);
	int s = h->stop;
	pthread_mutex_unlock(&h->lock);
	return s;
}

static void FinishJob(Handle *h)
{
	pthread_mutex_lock(&h->lock);
	h->running = 0;
	h->paused = 0;
	StoppedCallback cb = h->stopped;
	pthread_mutex_unlock(&h->lock);
	if (cb != NULL)
	{
		cb(h);
	}
}

/* Recording: the microphone stand-in delivers blocks by the clock; paused blocks are left out. */
static void *RecordJob(void *arg)
{
	Handle *h = arg;
	int16_t x[BLOCK_FRAMES * MAX_CH];
	int rate = h->micOpen ? h->mic.fmt.rate : h->out[h->outOpen[0] ? 0 : 1].fmt.rate;
	int ch = h->micOpen ? h->mic.fmt.ch : 1;
	uint64_t done = 0, micPos = 0;
	double t0 = NowMs();
	while (!StopRequested(h))
	{
		Tick();
		uint64_t due = (uint64_t)((NowMs() - t0) * rate / 1000.0);
		while (done < due)
		{
			int n = due - done < BLOCK_FRAMES ? (int)(due - done) : BLOCK_FRAMES;
			int got = h->micOpen ? ReadFrames(&h->mic, micPos, n, x) : 0;
			micPos += (uint64_t)got;
			memset(x + got * ch, 0, sizeof(int16_t) * (size_t)((n - got) * ch));
			pthread_mutex_lock(&h->lock);
			h->level = Peak(x, n * ch);
			if (!h->paused)
			{
				ChunkerFeed(h, x, n, ch, h->recMs, 1000.0 / rate);
				h->recMs += n * 1000.0 / rate;
				for (int i = 0; i < 2; i++)
				{
					if (h->outOpen[i])
					{
						/* flushed, so that a copy taken while recording holds the audio so far */
						WriteFrames(&h->out[i], x, n, rate, ch);
						fflush(h->out[i].f);
					}
				}
				WavOut *o = &h->out[h->outOpen[0] ? 0 : 1];
				h->actEnd = FramesToMs(o->dataLen / o->fmt.block, o->fmt.rate);
			}
			pthread_mutex_unlock(&h->lock);
			done += (uint64_t)n;
		}
	}
	pthread_mutex_lock(&h->lock);
	ChunkerFlush(h, h->recMs);
	h->level = 0;
	pthread_mutex_unlock(&h->lock);
	if (h->micOpen)
	{
		CloseWav(&h->mic);
		h->micOpen = 0;
	}
	FinishJob(h);
	return NULL;
}

/* Playback: the speaker stand-in; the position advances by the clock at the set speed. */
static void *PlayJob(void *arg)
{
	Handle *h = arg;
	double endMs = FramesToMs(h->jobTo, h->in.fmt.rate);
	double last = NowMs();
	for (;;)
	{
		Tick();
		double now = NowMs();
		pthread_mutex_lock(&h->lock);
		if (!h->paused)
		{
			h->playPos += (now - last) * h->speed;
		}
		if (h->playPos > endMs)
		{
			h->playPos = endMs;
		}
		int done = h->stop || h->playPos >= endMs;
		pthread_mutex_unlock(&h->lock);
		last = now;
		if (done)
		{
			break;
		}
	}
	FinishJob(h);
	return NULL;
}

/* Copy (raw bytes; Ogg Opus is decoded and encoded again), conversion (decode, convert, encode) and analysis
 * (chunking only), at full speed. */
static void *ProcessJob(void *arg)
{
	Handle *h = arg;
	WavIn *w = &h->in;
	int16_t x[BLOCK_FRAMES * MAX_CH];
	uint64_t pos = h->jobFrom;
	while (pos < h->jobTo && !StopRequested(h))
	{
		int n = h->jobTo - pos < BLOCK_FRAMES ? (int)(h->jobTo - pos) : BLOCK_FRAMES;
		int err = ERR_OK;
		if (h->copyMode && w->of == NULL)
		{
			uint8_t raw[BLOCK_FRAMES * MAX_CH * 4];
			size_t want = (size_t)n * (size_t)w->fmt.block;
			if (want > sizeof(raw))
			{
				n = (int)(sizeof(raw) / (size_t)w->fmt.block);
				want = (size_t)n * (size_t)w->fmt.block;
			}
			if (fseeko(w->f, (off_t)(w->dataOff + pos * w->fmt.block), SEEK_SET) != 0 || fread(raw, 1, want, w->f) != want)
			{
				break;
			}
			pthread_mutex_lock(&h->lock);
			if (h->outOpen[0])
			{
				err = WriteRaw(&h->out[0], raw, want);
			}
		}
		else
		{
			if ((n = ReadFrames(w, pos, n, x)) == 0)
			{
				break;
			}
			pthread_mutex_lock(&h->lock);
			ChunkerFeed(h, x, n, w->fmt.ch, pos * 1000.0 / w->fmt.rate, 1000.0 / w->fmt.rate);
			if (h->outOpen[0])
			{
				err = WriteFrames(&h->out[0], x, n, w->fmt.rate, w->fmt.ch);
			}
		}
		pos += (uint64_t)n;
		h->actEnd = FramesToMs(pos, w->fmt.rate);
		pthread_mutex_unlock(&h->lock);
		if (err != ERR_OK)
		{
			break;
		}
	}
	pthread_mutex_lock(&h->lock);
	ChunkerFlush(h, FramesToMs(pos, w->fmt.rate));
	pthread_mutex_unlock(&h->lock);
	FinishJob(h);
	return NULL;
}

static void JoinJob(Handle *h)
{
	if (h->threadLive)
	{
		if (pthread_equal(pthread_self(), h->thread))
		{
			pthread_detach(h->thread);
		}
		else
		{
			pthread_join(h->thread, NULL);
		}
		h->threadLive = 0;
	}
}

static void StopJob(Handle *h)
{
	pthread_mutex_lock(&h->lock);
	h->stop = 1;
	pthread_mutex_unlock(&h->lock);
	JoinJob(h);
}

/* ---- handles ---- */

EXPORT int AudioProcess_Create(void **ph)
{
	if (ph == NULL)
	{
		return ERR_INVALID_PTR;
	}
	Handle *h = calloc(1, sizeof(Handle));
	pthread_mutex_init(&h->lock, NULL);
	h->speed = 1;
	h->gain = 1;
	h->sensitivity = 1;
	pthread_mutex_lock(&g_handlesLock);
	h->next = g_handles;
	g_handles = h;
	pthread_mutex_unlock(&g_handlesLock);
	*ph = h;
	return ERR_OK;
}

EXPORT int AudioProcess_Destroy(void *p)
{
	Handle *h = Get(p), **pp;
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	StopJob(h);
	pthread_mutex_lock(&g_handlesLock);
	for (pp = &g_handles; *pp != h; pp = &(*pp)->next)
	{
	}
	*pp = h->next;
	pthread_mutex_unlock(&g_handlesLock);
	for (int i = 0; i < 2; i++)
	{
		CloseOut(h, i);
	}
	CloseWav(&h->in);
	CloseWav(&h->mic);
	for (int i = 0; i < 3; i++)
	{
		free(h->meta[i]);
	}
	free(h->tempDir);
	free(h->dataDir);
	free(h->silStart);
	free(h->silEnd);
	free(h->events);
	pthread_mutex_destroy(&h->lock);
	free(h);
	return ERR_OK;
}

EXPORT int AudioProcess_Init(void *p, const wchar_t *tempDir)
{
	Handle *h = Get(p);
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	if (tempDir == NULL || tempDir[0] == 0)
	{
		return ERR_INVALID_TEMP_DIR_PATH;
	}
	free(h->tempDir);
	h->tempDir = ToUtf8(tempDir);
	return ERR_OK;
}

EXPORT int AudioProcess_SetLocalDataDir(void *p, const wchar_t *dir)
{
	Handle *h = Get(p);
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	if (dir == NULL || dir[0] == 0)
	{
		return ERR_INVALID_LOCAL_DATA_DIR_PATH;
	}
	free(h->dataDir);
	h->dataDir = ToUtf8(dir);
	return ERR_OK;
}

EXPORT int AudioProcess_SetStoppedDelegate(void *p, StoppedCallback cb)
{
	Handle *h = Get(p);
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	pthread_mutex_lock(&h->lock);
	h->stopped = cb;
	pthread_mutex_unlock(&h->lock);
	return ERR_OK;
}


/* Entry points that only store a value on the handle (options and effects: nothing is made audible). */
#define SETTER(name, params, stmt) \
	EXPORT int AudioProcess_##name params \
	{ \
		Handle *h = Get(p); \
		if (h == NULL) \
		{ \
			return ERR_INVALID_HANDLE; \
		} \
		pthread_mutex_lock(&h->lock); \
		stmt; \
		pthread_mutex_unlock(&h->lock); \
		return ERR_OK; \
	}

SETTER(SetCopyMode, (void *p, int copyOnly), h->copyMode = copyOnly != 0)
SETTER(EnableFastConversion, (void *p, int enabled), h->fastConversion = enabled != 0)
SETTER(EnableAGC, (void *p, int enabled), h->agc = enabled != 0)
SETTER(EnableRecordingRawStreams, (void *p, int enabled), h->rawStreams = enabled != 0)
SETTER(EnableChunking, (void *p, int chunkSize), (h->chunking = 1, h->chunkSize = chunkSize))
SETTER(SetChunkingSensitivity, (void *p, float s), h->sensitivity = s < 0 ? 0 : s > 1 ? 1 : s)
SETTER(EnablePeak, (void *p), h->peak = 1)
SETTER(EnableComputeMfcc, (void *p), h->mfcc = 1)
SETTER(EnablePlayback, (void *p), h->playback = 1)
SETTER(EnableCancel, (void *p), h->cancel = 1)
SETTER(EnableSuppression, (void *p), h->suppression = 1)
SETTER(EnableGainNormalization, (void *p), h->gainNormalization = 1)
SETTER(EnableBrighten, (void *p), h->brighten = 1)
SETTER(EnableThin, (void *p), h->thin = 1)
SETTER(EnableHighCut, (void *p), h->highCut = 1)
SETTER(EnableMono, (void *p), h->mono = 1)
SETTER(SetHighPassFilter, (void *p, int passBand), h->highPass = passBand)
SETTER(SetVoice, (void *p, int voice), h->voice = voice)
SETTER(SetGain, (void *p, float gain), h->gain = gain)
SETTER(SetProcessOutputSaveArray, (void *p, const uint8_t *data), (void)data)
SETTER(ResetProcessingFlags, (void *p), (h->playback = h->chunking = h->peak = h->mfcc = 0,
	h->cancel = h->suppression = h->gainNormalization = h->brighten = 0,
	h->thin = h->highCut = h->mono = h->highPass = h->voice = 0))

EXPORT int AudioProcess_SetSpeed(void *p, float speed)
{
	Handle *h = Get(p);
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	if (!(speed > 0))
	{
		return ERR_INVALID_RANGE;
	}
	pthread_mutex_lock(&h->lock);
	h->speed = speed;
	pthread_mutex_unlock(&h->lock);
	return ERR_OK;
}

EXPORT int AudioProcess_SetSilences(void *p, const int *starts, const int *ends, int n)
{
	Handle *h = Get(p);
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	if (n < 0 || (n > 0 && (starts == NULL || ends == NULL)))
	{
		return ERR_INVALID_PTR;
	}
	pthread_mutex_lock(&h->lock);
	h->silStart = realloc(h->silStart, sizeof(int) * (size_t)(n + 1));
	h->silEnd = realloc(h->silEnd, sizeof(int) * (size_t)(n + 1));
	memcpy(h->silStart, starts, sizeof(int) * (size_t)n);
	memcpy(h->silEnd, ends, sizeof(int) * (size_t)n);
	h->silCount = n;
	pthread_mutex_unlock(&h->lock);
	return ERR_OK;
}

EXPORT int AudioProcess_SetMetaData(void *p, const wchar_t *album, const wchar_t *artist, const wchar_t *title)
{
	Handle *h = Get(p);
	const wchar_t *v[3] = { album, artist, title };
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	for (int i = 0; i < 3; i++)
	{
		free(h->meta[i]);
		h->meta[i] = ToUtf8(v[i]);
	}
	return ERR_OK;
}

/* The stand-in keeps no processing models: the saved array is empty. */
EXPORT int AudioProcess_GetProcessOutputSaveArraySize(void *p)
{
	return 0;
}

EXPORT int AudioProcess_GetProcessOutputSaveArray(void *p, uint8_t *out)
{
	return Get(p) != NULL ? ERR_OK : ERR_INVALID_HANDLE;
}

/* Video output (MP4) is a compressed format: not supported. */
EXPORT int AudioProcess_EnableVideo(void *p, int width, int height, int format)
{
	return Get(p) != NULL ? ERR_UNSUPPORTED_FORMAT : ERR_INVALID_HANDLE;
}

EXPORT int AudioProcess_AddVideoFrame(void *p, const uint8_t *buffer, int len, int displayDur)
{
	return Get(p) != NULL ? ERR_UNSUPPORTED_FORMAT : ERR_INVALID_HANDLE;
}

/* ---- files ---- */

static int OpenIn(void *p, const wchar_t *path, uint64_t start, uint64_t end, int format)
{
	Handle *h = Get(p);
	WavIn w;
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	if (h->running)
	{
		return ERR_OPERATION_RUNNING;
	}
	if (end != 0 && end <= start)
	{
		return ERR_INVALID_RANGE;
	}
	int err = OpenWav(path, start, end, format, &w);
	if (err == ERR_OK && !h->copyMode && !Decodable(&w.fmt))
	{
		CloseWav(&w);
		err = ERR_UNSUPPORTED_FORMAT;
	}
	if (err == ERR_OK)
	{
		JoinJob(h);
		CloseWav(&h->in);
		h->in = w;
		h->inOpen = 1;
	}
	return err;
}

EXPORT int AudioProcess_OpenInputFile(void *p, const wchar_t *path, int format)
{
	return OpenIn(p, path, 0, 0, format);
}

EXPORT int AudioProcess_OpenInputFileWithRange(void *p, const wchar_t *path, uint64_t startByte, uint64_t endByte, int format)
{
	return OpenIn(p, path, startByte, endByte, format);
}

EXPORT int AudioProcess_CloseInputFile(void *p)
{
	Handle *h = Get(p);
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	if (!h->inOpen)
	{
		return ERR_FILE_CLOSED;
	}
	StopJob(h);
	CloseWav(&h->in);
	h->inOpen = 0;
	return ERR_OK;
}

static int OpenOutput(void *p, int which, const wchar_t *path, int format, int rate, int ch, int bitrate)
{
	Handle *h = Get(p);
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	if (h->running)
	{
		return ERR_OPERATION_RUNNING;
	}
	if (h->outOpen[which])
	{
		CloseOut(h, which);
	}
	return OpenOut(h, which, path, format, rate, ch, bitrate);
}

/* bitRate: for WAV, AudioOutputBitrateFlag (7 = mu-law); any other value gives PCM 16-bit. */
EXPORT int AudioProcess_OpenOutputFile(void *p, const wchar_t *path, int format, int rate, int ch, int bitRate)
{
	return OpenOutput(p, 0, path, format, rate, ch, bitRate);
}

/* The second output (the recorder's backup WAV) gets the same recorded audio. */
EXPORT int AudioProcess_OpenOutputFile_2(void *p, const wchar_t *path, int format, int rate, int ch, int bitRate)
{
	return OpenOutput(p, 1, path, format, rate, ch, bitRate);
}

static int CloseOutput(void *p, int which)
{
	Handle *h = Get(p);
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	if (h->outOpen[which])
	{
		StopJob(h);
	}
	return CloseOut(h, which);
}

EXPORT int AudioProcess_CloseOutputFile(void *p)
{
	return CloseOutput(p, 0);
}

EXPORT int AudioProcess_CloseOutputFile_2(void *p)
{
	return CloseOutput(p, 1);
}

EXPORT int AudioProcess_GetFileDuration(void *p, int *ms)
{
	Handle *h = Get(p);
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	if (ms == NULL)
	{
		return ERR_INVALID_PTR;
	}
	if (!h->inOpen)
	{
		return ERR_FILE_CLOSED;
	}
	*ms = FramesToMs(h->in.frames, h->in.fmt.rate);
	return ERR_OK;
}

EXPORT int AudioProcess_SetInputInterval(void *p, int startMs, int endMs)
{
	Handle *h = Get(p);
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	if (startMs < 0 || endMs < 0 || (endMs != 0 && endMs < startMs))
	{
		return ERR_INVALID_RANGE;
	}
	pthread_mutex_lock(&h->lock);
	h->ivStart = startMs;
	h->ivEnd = endMs;
	pthread_mutex_unlock(&h->lock);
	return ERR_OK;
}

/* Supported: a WAV the library reads; Conversion: a WAV in another encoding; else Unsupported. */
EXPORT int AudioProcess_CheckFileSupport(void *p, const wchar_t *path, int format)
{
	WavIn w;
	if (OpenWav(path, 0, 0, format, &w) != ERR_OK)
	{
		return SUPPORT_UNSUPPORTED;
	}
	CloseWav(&w);
	return Decodable(&w.fmt) ? SUPPORT_SUPPORTED : SUPPORT_CONVERSION;
}

/* WAV files hold no index marks. status: bit 0 PCM above 48 kHz, bit 1 truncated (sizes never written). */
EXPORT int AudioProcess_GetIndexMarks(void *p, const wchar_t *path, int format, int *marks, int *numMarks, int *status)
{
	WavIn w;
	if (numMarks == NULL || status == NULL)
	{
		return ERR_INVALID_PTR;
	}
	int err = OpenWav(path, 0, 0, format, &w);
	if (err != ERR_OK)
	{
		return err;
	}
	CloseWav(&w);
	*numMarks = 0;
	*status = (w.fmt.tag == TAG_PCM && w.fmt.rate > 48000 ? 1 : 0) | (w.truncated ? 2 : 0);
	return ERR_OK;
}

/* Writes the RIFF, data and fact sizes of a WAV whose writer never closed it. */
EXPORT int AudioProcess_FixWAVFile(void *p, const wchar_t *path)
{
	WavIn w;
	uint8_t b[4];
	int err = ERR_OK;
	FILE *f = OpenW(path, "r+b");
	if (f == NULL)
	{
		return ERR_OPENING_FILE;
	}
	err = ParseWav(f, 0, 0, &w);
	uint64_t dataEnd = w.dataOff + w.dataLen + (w.dataLen & 1);
	if (err == ERR_OK && (w.truncated || w.riffEnd < dataEnd || w.riffEnd > w.fileEnd))
	{
		Wr32(b, (uint32_t)w.dataLen);
		if (fseeko(f, (off_t)w.sizePos, SEEK_SET) != 0 || fwrite(b, 1, 4, f) != 4)
		{
			err = ERR_WRITING_FILE;
		}
		Wr32(b, (uint32_t)((w.truncated ? dataEnd : w.fileEnd) - 8));
		if (fseeko(f, 4, SEEK_SET) != 0 || fwrite(b, 1, 4, f) != 4)
		{
			err = ERR_WRITING_FILE;
		}
		Wr32(b, (uint32_t)w.frames);
		if (w.factPos != 0 && (fseeko(f, (off_t)w.factPos, SEEK_SET) != 0 || fwrite(b, 1, 4, f) != 4))
		{
			err = ERR_WRITING_FILE;
		}
	}
	if (fclose(f) != 0 && err == ERR_OK)
	{
		err = ERR_WRITING_FILE;
	}
	return err;
}

/* ---- jobs: start, stop, state ---- */

static int PrepareFileJob(Handle *h)
{
	WavIn *w = &h->in;
	h->jobFrom = MsToFrames(h->ivStart, w->fmt.rate);
	h->jobTo = h->ivEnd == 0 ? w->frames : MsToFrames(h->ivEnd, w->fmt.rate);
	h->jobFrom = h->jobFrom < w->frames ? h->jobFrom : w->frames;
	h->jobTo = h->jobTo < w->frames ? h->jobTo : w->frames;
	h->jobTo = h->jobTo > h->jobFrom ? h->jobTo : h->jobFrom;
	h->actStart = h->actEnd = FramesToMs(h->jobFrom, w->fmt.rate);
	h->playPos = h->actStart;
	ChunkerInit(h, w->fmt.rate);
	if (h->kind == JOB_PROCESS && !h->copyMode && !Decodable(&w->fmt))
	{
		return ERR_UNSUPPORTED_FORMAT;
	}
	return h->kind == JOB_PROCESS && h->outOpen[0] ? SetUpOut(&h->out[0], &w->fmt, h->copyMode) : ERR_OK;
}

static int PrepareRecordJob(Handle *h)
{
	const char *mic = getenv("ZENREZA_MIC_WAV");
	WavFmt src = { TAG_PCM, 1, 0, 16, 2 };
	int err;
	h->micOpen = 0;
	if (mic != NULL && mic[0] != 0)
	{
		FILE *f = fopen(mic, "rb");
		if (f == NULL || ParseWav(f, 0, 0, &h->mic) != ERR_OK || !Decodable(&h->mic.fmt))
		{
			if (f != NULL)
			{
				fclose(f);
			}
			h->mic.f = NULL;
			return ERR_INPUT_DEVICE_ERROR;
		}
		h->micOpen = 1;
		src = h->mic.fmt;
	}
	for (int i = 0; i < 2; i++)
	{
		if (h->outOpen[i])
		{
			if (src.rate == 0)
			{
				src.rate = h->out[i].reqRate != 0 ? h->out[i].reqRate : DEFAULT_RATE;
			}
			if ((err = SetUpOut(&h->out[i], &src, 0)) != ERR_OK)
			{
				CloseWav(&h->mic);
				h->micOpen = 0;
				return err;
			}
			h->out[i].rs.primed = 0;
		}
	}
	h->recMs = 0;
	h->actStart = h->actEnd = 0;
	ChunkerInit(h, h->micOpen ? h->mic.fmt.rate : h->out[h->outOpen[0] ? 0 : 1].fmt.rate);
	return ERR_OK;
}

EXPORT int AudioProcess_Start(void *p)
{
	Handle *h = Get(p);
	int err;
	void *(*job)(void *);
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	if (h->running)
	{
		return ERR_OPERATION_RUNNING;
	}
	JoinJob(h);
	pthread_mutex_lock(&h->lock);
	h->evCount = 0;
	h->level = 0;
	if (h->inOpen)
	{
		h->kind = h->playback ? JOB_PLAY : JOB_PROCESS;
		job = h->playback ? PlayJob : ProcessJob;
		err = PrepareFileJob(h);
	}
	else if (h->outOpen[0] || h->outOpen[1])
	{
		h->kind = JOB_RECORD;
		job = RecordJob;
		err = PrepareRecordJob(h);
	}
	else
	{
		err = ERR_NO_FILE;
	}
	if (err == ERR_OK)
	{
		h->stop = 0;
		h->paused = 0;
		h->running = 1;
		h->startCount++;
		if (pthread_create(&h->thread, NULL, job, h) != 0)
		{
			h->running = 0;
			err = ERR_THREAD_CREATION_FAILED;
		}
		else
		{
			h->threadLive = 1;
		}
	}
	pthread_mutex_unlock(&h->lock);
	return err;
}

/* Ends the running job; its thread calls the stopped callback. */
EXPORT int AudioProcess_Stop(void *p)
{
	Handle *h = Get(p);
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	pthread_mutex_lock(&h->lock);
	h->stop = 1;
	pthread_mutex_unlock(&h->lock);
	return ERR_OK;
}

EXPORT int AudioProcess_Abort(void *p)
{
	return AudioProcess_Stop(p);
}

static int SetPaused(void *p, int kind, int paused)
{
	Handle *h = Get(p);
	int err = ERR_OK;
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	pthread_mutex_lock(&h->lock);
	if (h->running && h->kind == kind)
	{
		h->paused = paused;
	}
	else
	{
		err = ERR_OPERATION_NOT_RUNNING;
	}
	pthread_mutex_unlock(&h->lock);
	return err;
}

EXPORT int AudioProcess_PauseRecording(void *p)
{
	return SetPaused(p, JOB_RECORD, 1);
}

EXPORT int AudioProcess_ResumeRecording(void *p)
{
	return SetPaused(p, JOB_RECORD, 0);
}

EXPORT int AudioProcess_PausePlayback(void *p)
{
	return SetPaused(p, JOB_PLAY, 1);
}

EXPORT int AudioProcess_ResumePlayback(void *p)
{
	return SetPaused(p, JOB_PLAY, 0);
}

EXPORT int AudioProcess_ProcessingFinished(void *p, int *state)
{
	Handle *h = Get(p);
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	if (state == NULL)
	{
		return ERR_INVALID_PTR;
	}
	pthread_mutex_lock(&h->lock);
	*state = !h->running ? STATE_STOPPED : h->kind == JOB_PLAY ? STATE_PLAYING : STATE_PROCESSING;
	pthread_mutex_unlock(&h->lock);
	return ERR_OK;
}

/* Recording: (0, recorded length ms); files: (start, end or current position) in ms of the input. */
EXPORT int AudioProcess_GetActualTimes(void *p, int *start, int *end)
{
	Handle *h = Get(p);
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	if (start == NULL || end == NULL)
	{
		return ERR_INVALID_PTR;
	}
	pthread_mutex_lock(&h->lock);
	*start = h->actStart;
	*end = h->actEnd;
	pthread_mutex_unlock(&h->lock);
	return ERR_OK;
}

/* pos: absolute position in the file (ms); fileID: the 1-based count of Start calls on the handle. */
EXPORT int AudioProcess_GetPlayPos(void *p, int *pos, int *fileID)
{
	Handle *h = Get(p);
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	if (pos == NULL || fileID == NULL)
	{
		return ERR_INVALID_PTR;
	}
	pthread_mutex_lock(&h->lock);
	*pos = (int)h->playPos;
	*fileID = h->startCount;
	pthread_mutex_unlock(&h->lock);
	return ERR_OK;
}

EXPORT int AudioProcess_GetCurrentLevel(void *p, int *level)
{
	Handle *h = Get(p);
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	if (level == NULL)
	{
		return ERR_INVALID_PTR;
	}
	pthread_mutex_lock(&h->lock);
	*level = h->level;
	pthread_mutex_unlock(&h->lock);
	return ERR_OK;
}

/* Hands over the speech events found since the last call: alternating start and end times (ms);
 * the details (speaker IDs in the low byte) are all 0. */
EXPORT int AudioProcess_FetchChunkResults(void *p, int *main, int *sizeMain, int *detail, int *sizeDetail)
{
	Handle *h = Get(p);
	if (h == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	if (main == NULL || sizeMain == NULL || *sizeMain < 0)
	{
		return ERR_INVALID_PTR;
	}
	pthread_mutex_lock(&h->lock);
	int n = h->evCount < *sizeMain ? h->evCount : *sizeMain;
	memcpy(main, h->events, sizeof(int) * (size_t)n);
	memmove(h->events, h->events + n, sizeof(int) * (size_t)(h->evCount - n));
	h->evCount -= n;
	pthread_mutex_unlock(&h->lock);
	*sizeMain = n;
	if (sizeDetail != NULL)
	{
		int d = detail == NULL || *sizeDetail < 0 ? 0 : *sizeDetail < n ? *sizeDetail : n;
		if (d > 0)
		{
			memset(detail, 0, sizeof(int) * (size_t)d);
		}
		*sizeDetail = d;
	}
	return ERR_OK;
}

/* MFCC features are not computed: no frames are given (the callers accept zero bytes). */
EXPORT int AudioProcess_GetMfccInfo(void *p, int *info)
{
	if (Get(p) == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	if (info == NULL)
	{
		return ERR_INVALID_PTR;
	}
	memset(info, 0, sizeof(int) * 3);
	return ERR_OK;
}

EXPORT int AudioProcess_FetchMfcc(void *p, uint8_t *data, int *numBytes)
{
	if (Get(p) == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	if (numBytes == NULL)
	{
		return ERR_INVALID_PTR;
	}
	*numBytes = 0;
	return ERR_OK;
}

/* ---- devices: one default input (the microphone stand-in), no loopback ---- */

EXPORT unsigned AudioProcess_GetRecordingFeatures(void *p)
{
	return FEATURE_VOLUME | FEATURE_MULTI_DEVICES;
}

EXPORT int AudioProcess_GetRecordingDeviceCount(void *p, int type, int rebuildList)
{
	return type == 0 ? 1 : 0;
}

EXPORT int AudioProcess_GetRecordingDeviceID(void *p, int listIndex, int type, int *id)
{
	if (id == NULL)
	{
		return ERR_INVALID_PTR;
	}
	if (type != 0 || listIndex < -1 || listIndex > 0)
	{
		return ERR_DEVICE_UNAVAILABLE;
	}
	*id = MIC_ID;
	return ERR_OK;
}

/* The name is written as UTF-16 (a StringBuilder marshalled with CharSet.Unicode). */
EXPORT int AudioProcess_GetRecordingDeviceName(void *p, int listIndex, int type, uint16_t *name, int maxLen)
{
	static const char micName[] = "Microphone";
	if (name == NULL || maxLen < 1)
	{
		return ERR_INVALID_PTR;
	}
	if (type != 0 || listIndex < -1 || listIndex > 0)
	{
		return ERR_DEVICE_UNAVAILABLE;
	}
	int i;
	for (i = 0; micName[i] != 0 && i < maxLen - 1; i++)
	{
		name[i] = (uint16_t)micName[i];
	}
	name[i] = 0;
	return ERR_OK;
}

EXPORT int AudioProcess_SetRecordingDevices(void *p, const int *ids, int type, int n)
{
	if (Get(p) == NULL)
	{
		return ERR_INVALID_HANDLE;
	}
	for (int i = 0; i < n; i++)
	{
		if (type != 0 || (ids[i] != MIC_ID && ids[i] != -1))
		{
			return ERR_DEVICE_UNAVAILABLE;
		}
	}
	return ERR_OK;
}
