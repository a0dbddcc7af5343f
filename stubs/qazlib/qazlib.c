/*
 * Stand-in for the compression library that the messaging client's CompressHelper imports
 * (qazlib.dll): a stream that deflates or inflates whole buffers in pieces, over zlib.
 */
#include <stdlib.h>
#include <string.h>
#include <zlib.h>

typedef struct {
    z_stream z;
    int level;
    int writing;
    int reading;
    int inPos;   /* how far inflate has read the current source */
} Stream;

void *createStream(int level)
{
    Stream *s = calloc(1, sizeof(Stream));
    s->level = level;
    return s;
}

void deleteStream(Stream *s)
{
    if (s->writing)
        deflateEnd(&s->z);
    if (s->reading)
        inflateEnd(&s->z);
    free(s);
}

int beginWrite(Stream *s)
{
    s->writing = deflateInit(&s->z, s->level) == Z_OK;
    return s->writing;
}

int beginRead(Stream *s)
{
    s->inPos = 0;
    s->reading = inflateInit(&s->z) == Z_OK;
    return s->reading;
}

int endRead(Stream *s)
{
    s->reading = 0;
    return inflateEnd(&s->z) == Z_OK;
}

/* deflates src[*srcOffset..srclen) into dst[*dstOffset..dstlen) */
int writeContent(unsigned char *src, int *srcOffset, int srclen, unsigned char *dst, int *dstOffset, int dstlen, Stream *s)
{
    s->z.next_in = src + *srcOffset;
    s->z.avail_in = srclen - *srcOffset;
    s->z.next_out = dst + *dstOffset;
    s->z.avail_out = dstlen - *dstOffset;
    int ret = deflate(&s->z, Z_NO_FLUSH);
    *srcOffset = srclen - s->z.avail_in;
    *dstOffset = dstlen - s->z.avail_out;
    return ret == Z_OK || ret == Z_BUF_ERROR;
}

/* finishes the deflated stream into dst; bytesLeft tells whether more output is pending */
int endWrite(unsigned char *dst, int *dstOffset, int dstlen, int *bytesLeft, Stream *s)
{
    s->z.next_in = NULL;
    s->z.avail_in = 0;
    s->z.next_out = dst + *dstOffset;
    s->z.avail_out = dstlen - *dstOffset;
    int ret = deflate(&s->z, Z_FINISH);
    *dstOffset = dstlen - s->z.avail_out;
    *bytesLeft = ret != Z_STREAM_END;
    return ret == Z_OK || ret == Z_STREAM_END || ret == Z_BUF_ERROR;
}

/*
 * Inflates the source into dst[*dstOffset..dstlen). The source counts as read to its end only
 * once the stream has ended, so that a caller comes back for output that is still pending.
 */
int readContent(unsigned char *src, int *srcOffset, int srclen, unsigned char *dst, int *dstOffset, int dstlen, Stream *s)
{
    s->z.next_in = src + s->inPos;
    s->z.avail_in = srclen - s->inPos;
    s->z.next_out = dst + *dstOffset;
    s->z.avail_out = dstlen - *dstOffset;
    int ret = inflate(&s->z, Z_NO_FLUSH);
    s->inPos = srclen - s->z.avail_in;
    *dstOffset = dstlen - s->z.avail_out;
    if (ret == Z_STREAM_END || (ret != Z_OK && ret != Z_BUF_ERROR))
        *srcOffset = srclen;
    else
        *srcOffset = s->inPos < srclen ? s->inPos : srclen - 1;
    return ret;
}
