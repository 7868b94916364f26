/*
 * acm.c - a plain stand-in of Windows' Audio Compression Manager (msacm32) for running
 * the scripts under Mono on Linux, decoding MP3 through Debian's libmpg123.
 * It holds only what NAudio 2.2.1 calls to turn an mp3 into WAV (Mp3FileReader with
 * AcmMp3FrameDecompressor, then WaveFormatConversionStream): acmFormatSuggest,
 * acmStreamOpen, acmStreamSize, acmStreamPrepareHeader, acmStreamConvert,
 * acmStreamUnprepareHeader and acmStreamClose, for two kinds of stream:
 *   - MPEG audio (MPEGLAYER3WAVEFORMAT) to PCM, the frames fed to libmpg123;
 *   - PCM to PCM (8/16/24/32-bit integer or float), with channel mixing and a
 *     windowed-sinc resampler when the sample rates differ.
 * Mono maps "msacm32.dll" to this library through NAudio.WinMM.dll.config (dllmap).
 * Structures follow the Windows layouts as NAudio marshals them on 64-bit:
 * WAVEFORMATEX packed to 2 bytes, ACMSTREAMHEADER with natural alignment (128 bytes).
 * Streams are synchronous; there are no drivers, filters or callbacks.
 */
#include <math.h>
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <mpg123.h>

#define EXPORT __attribute__((visibility("default")))

/* MMRESULT values */
#define MMSYSERR_NOERROR     0
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_NOMEM       7
#define MMSYSERR_INVALFLAG   10
#define MMSYSERR_INVALPARAM  11
#define ACMERR_NOTPOSSIBLE   512
#define ACMERR_UNPREPARED    514

#define ACM_STREAMOPENF_QUERY        0x1
#define ACM_STREAMOPENF_ASYNC        0x2
#define ACM_STREAMSIZEF_DESTINATION  0x1
#define ACM_STREAMCONVERTF_BLOCKALIGN 0x4
#define ACM_STREAMCONVERTF_START     0x10
#define ACM_STREAMCONVERTF_END       0x20
#define ACMSTREAMHEADER_STATUSF_DONE     0x10000
#define ACMSTREAMHEADER_STATUSF_PREPARED 0x20000
#define ACMSTREAMHEADER_STATUSF_INQUEUE  0x100000
#define ACM_FORMATSUGGESTF_WFORMATTAG     0x10000
#define ACM_FORMATSUGGESTF_NCHANNELS      0x20000
#define ACM_FORMATSUGGESTF_NSAMPLESPERSEC 0x40000
#define ACM_FORMATSUGGESTF_WBITSPERSAMPLE 0x80000

#define WAVE_FORMAT_PCM        0x0001
#define WAVE_FORMAT_IEEE_FLOAT 0x0003
#define WAVE_FORMAT_MPEG       0x0050
#define WAVE_FORMAT_MPEGLAYER3 0x0055
#define WAVE_FORMAT_EXTENSIBLE 0xFFFE

#pragma pack(push, 2)
typedef struct {
    uint16_t wFormatTag, nChannels;
    uint32_t nSamplesPerSec, nAvgBytesPerSec;
    uint16_t nBlockAlign, wBitsPerSample, cbSize;
} WAVEFORMATEX;                                   /* 18 bytes; MP3's 12 extra bytes follow */
#pragma pack(pop)

typedef struct {
    uint32_t cbStruct, fdwStatus;
    intptr_t dwUser;
    uint8_t *pbSrc;
    uint32_t cbSrcLength, cbSrcLengthUsed;
    intptr_t dwSrcUser;
    uint8_t *pbDst;
    uint32_t cbDstLength, cbDstLengthUsed;
    intptr_t dwDstUser;
    uint32_t dwReservedDriver[15];
} ACMSTREAMHEADER;                                /* 128 bytes on 64-bit */

enum { K_PCM, K_FLOAT, K_MPEG };

typedef struct {
    int kind, channels, bits, block;              /* block: bytes a frame (1 for MPEG) */
    uint32_t rate, avg;
} fmt_t;

#define MAXCH     8
#define CHUNK     4096                            /* frames converted at a time */
#define ZEROS     32                              /* sinc zero crossings each side */
#define TABRES    512                             /* kernel table steps an input sample */
#define MP3_FRAME 1152
#define MAGIC     0x4d434153u

typedef struct {
    uint32_t magic;
    fmt_t src, dst, mid;                          /* mid: what gets resampled (decoder output or src) */
    mpg123_handle *mh;
    int half;                                     /* resampler taps each side; 0 = same rate */
    float *table;                                 /* kernel h(x), x in [0, half], TABRES steps */
    float *hist; size_t nhist, caphist;           /* pending input frames, dst channels */
    size_t ipos; uint32_t frac;                   /* next output at hist[ipos] + frac/dst.rate */
    uint8_t *out; size_t nout, capout;            /* converted bytes not yet handed out */
    float in[CHUNK * MAXCH], mix[CHUNK * MAXCH];
    uint8_t dec[CHUNK * MAXCH * 4];
} stream_t;

static int parse_format(const void *p, fmt_t *f)
{
    WAVEFORMATEX w;
    if (p == NULL)
        return 0;
    memcpy(&w, p, sizeof w);
    unsigned tag = w.wFormatTag;
    if (tag == WAVE_FORMAT_EXTENSIBLE) {          /* SubFormat GUID at 24, its first word the tag */
        uint16_t sub;
        if (w.cbSize < 22)
            return 0;
        memcpy(&sub, (const uint8_t *)p + 24, 2);
        tag = sub;
    }
    memset(f, 0, sizeof *f);
    f->channels = w.nChannels;
    f->rate = w.nSamplesPerSec;
    f->avg = w.nAvgBytesPerSec;
    f->bits = w.wBitsPerSample;
    if (f->channels < 1 || f->channels > MAXCH || f->rate < 1000 || f->rate > 768000)
        return 0;
    if (tag == WAVE_FORMAT_MPEGLAYER3 || tag == WAVE_FORMAT_MPEG) {
        f->kind = K_MPEG;
        f->block = 1;
        return f->channels <= 2;
    }
    if (tag == WAVE_FORMAT_PCM)
        f->kind = K_PCM;
    else if (tag == WAVE_FORMAT_IEEE_FLOAT)
        f->kind = K_FLOAT;
    else
        return 0;
    if (f->kind == K_PCM ? (f->bits != 8 && f->bits != 16 && f->bits != 24 && f->bits != 32)
                         : (f->bits != 32 && f->bits != 64))
        return 0;
    f->block = f->channels * f->bits / 8;
    return 1;
}

/* Samples of one format to floats in [-1, 1), interleaved. */
static void to_float(const uint8_t *p, const fmt_t *f, size_t n, float *x)
{
    for (size_t i = 0; i < n; i++, p += f->bits / 8) {
        if (f->kind == K_FLOAT) {
            if (f->bits == 32) { float v; memcpy(&v, p, 4); x[i] = v; }
            else { double v; memcpy(&v, p, 8); x[i] = (float)v; }
        } else if (f->bits == 8) {
            x[i] = (p[0] - 128) / 128.0f;
        } else if (f->bits == 16) {
            int16_t v; memcpy(&v, p, 2); x[i] = v / 32768.0f;
        } else if (f->bits == 24) {
            int32_t v = (int32_t)((uint32_t)p[0] << 8 | (uint32_t)p[1] << 16 | (uint32_t)p[2] << 24);
            x[i] = (float)((v >> 8) / 8388608.0);
        } else {
            int32_t v; memcpy(&v, p, 4); x[i] = (float)(v / 2147483648.0);
        }
    }
}

static long clampl(double v, long lo, long hi)
{
    long r = lrint(v);
    return r < lo ? lo : r > hi ? hi : r;
}

static int reserve(void **buf, size_t *cap, size_t need, size_t unit)
{
    if (need <= *cap)
        return 1;
    size_t n = *cap ? *cap : 4096;
    while (n < need)
        n *= 2;
    void *b = realloc(*buf, n * unit);
    if (b == NULL)
        return 0;
    *buf = b;
    *cap = n;
    return 1;
}

/* Appends n frames (dst channels, floats) to the output in the destination format. */
static int put_frames(stream_t *s, const float *y, size_t n)
{
    const fmt_t *f = &s->dst;
    size_t count = n * f->channels, bytes = (size_t)f->bits / 8;
    if (!reserve((void **)&s->out, &s->capout, s->nout + n * f->block, 1))
        return 0;
    uint8_t *p = s->out + s->nout;
    for (size_t i = 0; i < count; i++, p += bytes) {
        double v = y[i];
        if (f->kind == K_FLOAT) {
            if (bytes == 4) { float w = (float)v; memcpy(p, &w, 4); }
            else memcpy(p, &v, 8);
        } else if (bytes == 1) {
            p[0] = (uint8_t)(clampl(v * 128.0, -128, 127) + 128);
        } else if (bytes == 2) {
            int16_t w = (int16_t)clampl(v * 32768.0, -32768, 32767); memcpy(p, &w, 2);
        } else if (bytes == 3) {
            long w = clampl(v * 8388608.0, -8388608, 8388607);
            p[0] = (uint8_t)w; p[1] = (uint8_t)(w >> 8); p[2] = (uint8_t)(w >> 16);
        } else {
            int32_t w = (int32_t)clampl(v * 2147483648.0, INT32_MIN, INT32_MAX); memcpy(p, &w, 4);
        }
    }
    s->nout += n * f->block;
    return 1;
}

/* Windowed-sinc kernel, linear between table steps; |d| <= half. */
static float kernel(const stream_t *s, double d)
{
    double pos = fabs(d) * TABRES;
    size_t i = (size_t)pos;
    float a = s->table[i], b = s->table[i + 1];
    return a + (b - a) * (float)(pos - (double)i);
}

/* Makes every output frame whose input window is complete. */
static int resample_run(stream_t *s)
{
    int C = s->dst.channels, H = s->half;
    uint32_t in = s->mid.rate, out = s->dst.rate;
    size_t ny = 0;
    while (s->ipos + H < s->nhist) {
        double t = (double)s->frac / out;
        float *y = s->mix + ny * C;
        for (int c = 0; c < C; c++)
            y[c] = 0;
        for (int j = 1 - H; j <= H; j++) {
            float h = kernel(s, t - j);
            const float *x = s->hist + (s->ipos + j) * C;
            for (int c = 0; c < C; c++)
                y[c] += h * x[c];
        }
        s->frac += in;
        s->ipos += s->frac / out;
        s->frac %= out;
        if (++ny == CHUNK) {
            if (!put_frames(s, s->mix, ny))
                return 0;
            ny = 0;
        }
    }
    if (ny && !put_frames(s, s->mix, ny))
        return 0;
    size_t drop = s->ipos + 1 > (size_t)H ? s->ipos + 1 - H : 0;   /* keep hist[ipos-H+1 ..] */
    if (drop > s->nhist)
        drop = s->nhist;
    memmove(s->hist, s->hist + drop * C, (s->nhist - drop) * C * sizeof(float));
    s->nhist -= drop;
    s->ipos -= drop;
    return 1;
}

/* Takes n frames of floats in mid channels: mixes them to dst channels, resamples, outputs. */
static int push_frames(stream_t *s, const float *x, size_t n)
{
    int Ci = s->mid.channels, Co = s->dst.channels;
    float *y = s->mix;
    for (size_t i = 0; i < n; i++) {
        const float *a = x + i * Ci;
        float *b = y + i * Co;
        for (int o = 0; o < Co; o++) {
            if (Co >= Ci) {
                b[o] = a[o % Ci];                 /* same layout, or copies of the fewer channels */
            } else {
                float sum = 0;                    /* mix-down: the mean of the channels folded here */
                int k = 0;
                for (int c = o; c < Ci; c += Co, k++)
                    sum += a[c];
                b[o] = sum / k;
            }
        }
    }
    if (s->half == 0)
        return put_frames(s, y, n);
    if (!reserve((void **)&s->hist, &s->caphist, s->nhist + n, Co * sizeof(float)))
        return 0;
    memcpy(s->hist + s->nhist * Co, y, n * Co * sizeof(float));
    s->nhist += n;
    return resample_run(s);
}

static int push_bytes(stream_t *s, const uint8_t *p, size_t frames)
{
    while (frames > 0) {
        size_t n = frames < CHUNK ? frames : CHUNK;
        to_float(p, &s->mid, n * s->mid.channels, s->in);
        if (!push_frames(s, s->in, n))
            return 0;
        p += n * s->mid.block;
        frames -= n;
    }
    return 1;
}

/* Back to the start of a stream: empty resampler (lead-in of zeros) and output, new decoder. */
static int stream_restart(stream_t *s)
{
    s->nout = 0;
    s->nhist = 0;
    s->frac = 0;
    s->ipos = s->half;
    if (s->half) {
        if (!reserve((void **)&s->hist, &s->caphist, s->half, s->dst.channels * sizeof(float)))
            return 0;
        memset(s->hist, 0, (size_t)s->half * s->dst.channels * sizeof(float));
        s->nhist = s->half;
    }
    if (s->mh) {
        mpg123_close(s->mh);
        if (mpg123_open_feed(s->mh) != MPG123_OK)
            return 0;
    }
    return 1;
}

static void stream_free(stream_t *s)
{
    if (s->mh)
        mpg123_delete(s->mh);
    free(s->table);
    free(s->hist);
    free(s->out);
    s->magic = 0;
    free(s);
}

static pthread_once_t mpg123_once = PTHREAD_ONCE_INIT;
static void mpg123_start(void) { mpg123_init(); }

/* The MPEG decoder, giving floats (or 16-bit) at the stream's rate and channels. */
static int open_decoder(stream_t *s)
{
    int err;
    pthread_once(&mpg123_once, mpg123_start);
    s->mh = mpg123_new(NULL, &err);
    if (s->mh == NULL)
        return 0;
    /* No gapless trimming: every frame handed in comes out whole, as with Windows' decoder. */
    mpg123_param(s->mh, MPG123_ADD_FLAGS, MPG123_QUIET, 0);
    mpg123_param(s->mh, MPG123_REMOVE_FLAGS, MPG123_GAPLESS, 0);
    int ch = s->src.channels == 1 ? MPG123_MONO : MPG123_STEREO;
    mpg123_format_none(s->mh);
    s->mid.kind = K_FLOAT;
    s->mid.bits = 32;
    if (mpg123_format(s->mh, (long)s->src.rate, ch, MPG123_ENC_FLOAT_32) != MPG123_OK) {
        s->mid.kind = K_PCM;
        s->mid.bits = 16;
        if (mpg123_format(s->mh, (long)s->src.rate, ch, MPG123_ENC_SIGNED_16) != MPG123_OK)
            return 0;
    }
    s->mid.channels = s->src.channels;
    s->mid.rate = s->src.rate;
    s->mid.block = s->mid.channels * s->mid.bits / 8;
    return 1;
}

static int decode(stream_t *s, const uint8_t *p, size_t n)
{
    if (n > 0 && mpg123_feed(s->mh, p, n) != MPG123_OK)
        return 0;
    for (;;) {
        size_t done = 0;
        int r = mpg123_read(s->mh, s->dec, sizeof s->dec - sizeof s->dec % s->mid.block, &done);
        if (done > 0 && !push_bytes(s, s->dec, done / s->mid.block))
            return 0;
        if (r == MPG123_OK || r == MPG123_NEW_FORMAT)
            continue;
        return 1;                                 /* wants more input, or a bad frame: skipped */
    }
}

/* Upper bound of the frames (at the destination rate) that `bytes` of source give. */
static uint64_t dest_frames(const stream_t *s, uint64_t bytes)
{
    uint64_t in;
    if (s->src.kind == K_MPEG)
        in = bytes * s->src.rate / (s->src.avg ? s->src.avg : 4000) + 2 * MP3_FRAME;
    else
        in = bytes / s->src.block;
    return (in * s->dst.rate + s->mid.rate - 1) / s->mid.rate + 1;
}

EXPORT int32_t acmFormatSuggest(intptr_t had, const void *pwfxSrc, void *pwfxDst,
                                uint32_t cbwfxDst, uint32_t fdwSuggest)
{
    fmt_t src;
    WAVEFORMATEX want, w;
    (void)had;
    if (fdwSuggest & ~0x00FF0000u)
        return MMSYSERR_INVALFLAG;
    if (pwfxDst == NULL || cbwfxDst < 16)
        return MMSYSERR_INVALPARAM;
    if (!parse_format(pwfxSrc, &src))
        return ACMERR_NOTPOSSIBLE;
    memset(&want, 0, sizeof want);
    memcpy(&want, pwfxDst, cbwfxDst < sizeof want ? cbwfxDst : sizeof want);
    if ((fdwSuggest & ACM_FORMATSUGGESTF_WFORMATTAG) && want.wFormatTag != WAVE_FORMAT_PCM)
        return ACMERR_NOTPOSSIBLE;
    memset(&w, 0, sizeof w);
    w.wFormatTag = WAVE_FORMAT_PCM;
    w.nChannels = (uint16_t)src.channels;
    w.nSamplesPerSec = src.rate;
    w.wBitsPerSample = (uint16_t)(src.kind == K_PCM ? src.bits : 16);
    if (fdwSuggest & ACM_FORMATSUGGESTF_NCHANNELS)
        w.nChannels = want.nChannels;
    if (fdwSuggest & ACM_FORMATSUGGESTF_NSAMPLESPERSEC)
        w.nSamplesPerSec = want.nSamplesPerSec;
    if (fdwSuggest & ACM_FORMATSUGGESTF_WBITSPERSAMPLE)
        w.wBitsPerSample = want.wBitsPerSample;
    w.nBlockAlign = (uint16_t)(w.nChannels * w.wBitsPerSample / 8);
    w.nAvgBytesPerSec = w.nSamplesPerSec * w.nBlockAlign;
    fmt_t check;
    if (!parse_format(&w, &check))
        return ACMERR_NOTPOSSIBLE;
    memcpy(pwfxDst, &w, cbwfxDst < sizeof w ? cbwfxDst : sizeof w);
    return MMSYSERR_NOERROR;
}

EXPORT int32_t acmStreamOpen(intptr_t *phas, intptr_t had, const void *pwfxSrc,
                             const void *pwfxDst, const void *pwfltr, intptr_t dwCallback,
                             intptr_t dwInstance, uint32_t fdwOpen)
{
    fmt_t src, dst;
    (void)had; (void)dwCallback; (void)dwInstance;
    if (phas)
        *phas = 0;
    if (!parse_format(pwfxSrc, &src) || !parse_format(pwfxDst, &dst) || dst.kind == K_MPEG
        || pwfltr != NULL || (fdwOpen & ACM_STREAMOPENF_ASYNC))
        return ACMERR_NOTPOSSIBLE;
    if (fdwOpen & ACM_STREAMOPENF_QUERY)
        return MMSYSERR_NOERROR;
    if (phas == NULL)
        return MMSYSERR_INVALPARAM;
    stream_t *s = calloc(1, sizeof *s);
    if (s == NULL)
        return MMSYSERR_NOMEM;
    s->magic = MAGIC;
    s->src = src;
    s->dst = dst;
    s->mid = src;
    if (src.kind == K_MPEG && !open_decoder(s)) {
        stream_free(s);
        return ACMERR_NOTPOSSIBLE;
    }
    if (s->mid.rate != dst.rate) {
        /* Low-pass below the lower Nyquist frequency, Blackman window over ZEROS crossings. */
        double ratio = (double)dst.rate / s->mid.rate;
        double fc = 0.5 * (ratio < 1 ? ratio : 1) * 0.92;    /* cycles an input sample */
        s->half = (int)ceil(ZEROS / (2 * fc));
        size_t n = (size_t)s->half * TABRES + 2;
        s->table = malloc(n * sizeof(float));
        if (s->table == NULL) {
            stream_free(s);
            return MMSYSERR_NOMEM;
        }
        for (size_t i = 0; i < n; i++) {
            double x = (double)i / TABRES, u = x / s->half, a = 2 * M_PI * fc * x;
            double sinc = x == 0 ? 1 : sin(a) / a;
            double win = u >= 1 ? 0 : 0.42 + 0.5 * cos(M_PI * u) + 0.08 * cos(2 * M_PI * u);
            s->table[i] = (float)(2 * fc * sinc * win);
        }
    }
    if (!stream_restart(s)) {
        stream_free(s);
        return MMSYSERR_NOMEM;
    }
    *phas = (intptr_t)s;
    return MMSYSERR_NOERROR;
}

static stream_t *handle(intptr_t has)
{
    stream_t *s = (stream_t *)has;
    return s != NULL && s->magic == MAGIC ? s : NULL;
}

EXPORT int32_t acmStreamClose(intptr_t has, uint32_t fdwClose)
{
    stream_t *s = handle(has);
    (void)fdwClose;
    if (s == NULL)
        return MMSYSERR_INVALHANDLE;
    stream_free(s);
    return MMSYSERR_NOERROR;
}

EXPORT int32_t acmStreamSize(intptr_t has, uint32_t cbInput, uint32_t *pdwOutputBytes,
                             uint32_t fdwSize)
{
    stream_t *s = handle(has);
    uint64_t r;
    if (s == NULL)
        return MMSYSERR_INVALHANDLE;
    if (pdwOutputBytes == NULL)
        return MMSYSERR_INVALPARAM;
    if (fdwSize & ~ACM_STREAMSIZEF_DESTINATION)
        return MMSYSERR_INVALFLAG;
    if (fdwSize & ACM_STREAMSIZEF_DESTINATION) {     /* source bytes for cbInput of destination */
        uint64_t frames = (uint64_t)(cbInput / s->dst.block) * s->mid.rate / s->dst.rate;
        r = s->src.kind == K_MPEG ? frames * (s->src.avg ? s->src.avg : 4000) / s->src.rate
                                  : frames * s->src.block;
    } else {
        r = cbInput < (uint32_t)s->src.block ? 0 : dest_frames(s, cbInput) * s->dst.block;
    }
    if (r == 0)
        return ACMERR_NOTPOSSIBLE;
    *pdwOutputBytes = r > 0x7fffffffu ? 0x7fffffffu - 0x7fffffffu % s->dst.block : (uint32_t)r;
    return MMSYSERR_NOERROR;
}

EXPORT int32_t acmStreamPrepareHeader(intptr_t has, ACMSTREAMHEADER *pash, uint32_t fdwPrepare)
{
    (void)fdwPrepare;
    if (handle(has) == NULL)
        return MMSYSERR_INVALHANDLE;
    if (pash == NULL || pash->cbStruct < offsetof(ACMSTREAMHEADER, dwReservedDriver))
        return MMSYSERR_INVALPARAM;
    pash->fdwStatus = ACMSTREAMHEADER_STATUSF_PREPARED;
    return MMSYSERR_NOERROR;
}

EXPORT int32_t acmStreamUnprepareHeader(intptr_t has, ACMSTREAMHEADER *pash, uint32_t fdwUnprepare)
{
    (void)fdwUnprepare;
    if (handle(has) == NULL)
        return MMSYSERR_INVALHANDLE;
    if (pash == NULL || pash->cbStruct < offsetof(ACMSTREAMHEADER, dwReservedDriver))
        return MMSYSERR_INVALPARAM;
    if (!(pash->fdwStatus & ACMSTREAMHEADER_STATUSF_PREPARED))
        return ACMERR_UNPREPARED;
    pash->fdwStatus &= ~ACMSTREAMHEADER_STATUSF_PREPARED;
    return MMSYSERR_NOERROR;
}

EXPORT int32_t acmStreamConvert(intptr_t has, ACMSTREAMHEADER *pash, uint32_t fdwConvert)
{
    stream_t *s = handle(has);
    if (s == NULL)
        return MMSYSERR_INVALHANDLE;
    if (fdwConvert & ~(uint32_t)(ACM_STREAMCONVERTF_BLOCKALIGN | ACM_STREAMCONVERTF_START
                                 | ACM_STREAMCONVERTF_END))
        return MMSYSERR_INVALFLAG;
    if (pash == NULL || pash->cbStruct < offsetof(ACMSTREAMHEADER, dwReservedDriver)
        || (pash->cbSrcLength && pash->pbSrc == NULL) || (pash->cbDstLength && pash->pbDst == NULL))
        return MMSYSERR_INVALPARAM;
    if (!(pash->fdwStatus & ACMSTREAMHEADER_STATUSF_PREPARED))
        return ACMERR_UNPREPARED;
    pash->fdwStatus &= ~(uint32_t)(ACMSTREAMHEADER_STATUSF_DONE | ACMSTREAMHEADER_STATUSF_INQUEUE);
    if ((fdwConvert & ACM_STREAMCONVERTF_START) && !stream_restart(s))
        return MMSYSERR_NOMEM;

    /* All whole source blocks are taken; what they give beyond the destination waits. */
    size_t used = pash->cbSrcLength - pash->cbSrcLength % s->src.block;
    int ok = s->src.kind == K_MPEG ? decode(s, pash->pbSrc, used)
                                   : push_bytes(s, pash->pbSrc, used / s->src.block);
    if (ok && (fdwConvert & ACM_STREAMCONVERTF_END) && s->half) {
        /* Flush the resampler with zeros as long as its window reaches back into the input. */
        size_t n = (size_t)s->half, C = (size_t)s->dst.channels;
        ok = reserve((void **)&s->hist, &s->caphist, s->nhist + n, C * sizeof(float));
        if (ok) {
            memset(s->hist + s->nhist * C, 0, n * C * sizeof(float));
            s->nhist += n;
            ok = resample_run(s);
        }
    }
    if (!ok)
        return MMSYSERR_NOMEM;
    size_t give = s->nout < pash->cbDstLength ? s->nout : pash->cbDstLength;
    give -= give % s->dst.block;
    memcpy(pash->pbDst, s->out, give);
    memmove(s->out, s->out + give, s->nout - give);
    s->nout -= give;
    pash->cbSrcLengthUsed = (uint32_t)used;
    pash->cbDstLengthUsed = (uint32_t)give;
    pash->fdwStatus |= ACMSTREAMHEADER_STATUSF_DONE;
    return MMSYSERR_NOERROR;
}
