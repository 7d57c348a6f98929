/*
 * A stand-in for the Strike7 device and its server, not the device.
 * It takes the place of the native library Strike7API.dll on machines that have neither:
 * every applet call is written as one line to a log (the file named by STRIKE7_LOG, else
 * standard output), and the Strike7Device_* functions call the registered callbacks as the
 * device would. Built with gcc into libStrike7API.so by Strike7API.targets beside it.
 */
#include <stdio.h>
#include <stdlib.h>

typedef void (*ActiveEvent)(unsigned short appletId, unsigned short endPointId, unsigned int endPointType);
typedef void (*EndPointEvent)(unsigned short appletId, unsigned short endPointId);
typedef void (*TouchEvent)(unsigned short appletId, unsigned short endPointId, unsigned int x, unsigned int y, int pressed);

/* One registered callback of each kind, with the applet ID it was registered for (0 = all). */
static ActiveEvent m_active;
static unsigned short m_activeId;
static EndPointEvent m_inactive;
static unsigned short m_inactiveId;
static EndPointEvent m_reset;
static unsigned short m_resetId;
static TouchEvent m_touch;
static unsigned short m_touchId;

/* The last applet ID handed out by OpenApplet. */
static unsigned short m_lastAppletId;

/* Starts a log line with the function's name; the file is opened for each line. */
static FILE *log_begin(const char *function)
{
    const char *path = getenv("STRIKE7_LOG");
    FILE *log = path != NULL ? fopen(path, "a") : NULL;
    if (log == NULL)
        log = stdout;
    fputs(function, log);
    return log;
}

/* Ends the log line and flushes it. */
static void log_end(FILE *log)
{
    fputc('\n', log);
    fflush(log);
    if (log != stdout)
        fclose(log);
}

/* Writes a UTF-16 string as UTF-8. */
static void log_text(FILE *log, const unsigned short *text)
{
    fputc(' ', log);
    for (; *text != 0; text++)
    {
        unsigned int c = *text;
        /* A surrogate pair makes one code point. */
        if (c >= 0xD800 && c < 0xDC00 && text[1] >= 0xDC00 && text[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++text - 0xDC00);
        if (c < 0x80)
            fputc(c, log);
        else if (c < 0x800)
            fprintf(log, "%c%c", 0xC0 | (c >> 6), 0x80 | (c & 0x3F));
        else if (c < 0x10000)
            fprintf(log, "%c%c%c", 0xE0 | (c >> 12), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
        else
            fprintf(log, "%c%c%c%c", 0xF0 | (c >> 18), 0x80 | ((c >> 12) & 0x3F), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
    }
}

/* Writes width x height 32-bit ARGB pixels, row by row. */
static void log_pixels(FILE *log, unsigned int width, unsigned int height, const unsigned int *pixels)
{
    unsigned int i;
    for (i = 0; i < width * height; i++)
        fprintf(log, " %08X", pixels[i]);
}

void RegisterAppletActiveEvent(ActiveEvent callback, unsigned short id)
{
    m_active = callback;
    m_activeId = id;
}

void RegisterAppletInactiveEvent(EndPointEvent callback, unsigned short id)
{
    m_inactive = callback;
    m_inactiveId = id;
}

void RegisterAppletResetEvent(EndPointEvent callback, unsigned short id)
{
    m_reset = callback;
    m_resetId = id;
}

void RegisterAppletTouchEvent(TouchEvent callback, unsigned short id)
{
    m_touch = callback;
    m_touchId = id;
}

unsigned short OpenApplet(const unsigned short *name, unsigned int iconWidth, unsigned int iconHeight,
    const unsigned int *iconRGBA, const unsigned int *supportedDevices)
{
    const unsigned int *device;
    FILE *log = log_begin("OpenApplet");
    log_text(log, name);
    fprintf(log, " %u %u", iconWidth, iconHeight);
    log_pixels(log, iconWidth, iconHeight, iconRGBA);
    for (device = supportedDevices; *device != 0; device++)
        fprintf(log, " %u", *device);
    log_end(log);

    /* The server refuses an applet that supports no device. */
    if (supportedDevices[0] == 0)
        return 0;
    return ++m_lastAppletId;
}

void CloseApplet(unsigned short appletId, unsigned short endPointId)
{
    FILE *log = log_begin("CloseApplet");
    fprintf(log, " %u %u", appletId, endPointId);
    log_end(log);
}

void AppletScroll(unsigned short appletId, unsigned short endPointId, unsigned int fromX, unsigned int fromY,
    unsigned int width, unsigned int height, int distanceX, int distanceY)
{
    FILE *log = log_begin("AppletScroll");
    fprintf(log, " %u %u %u %u %u %u %d %d", appletId, endPointId, fromX, fromY, width, height, distanceX, distanceY);
    log_end(log);
}

void AppletDraw(unsigned short appletId, unsigned short endPointId, int x, int y,
    unsigned int width, unsigned int height, const unsigned int *data)
{
    FILE *log = log_begin("AppletDraw");
    fprintf(log, " %u %u %d %d %u %u", appletId, endPointId, x, y, width, height);
    log_pixels(log, width, height, data);
    log_end(log);
}

void AppletFill(unsigned short appletId, unsigned short endPointId, int x, int y,
    unsigned int width, unsigned int height, unsigned int colour)
{
    FILE *log = log_begin("AppletFill");
    fprintf(log, " %u %u %d %d %u %u %08X", appletId, endPointId, x, y, width, height, colour);
    log_end(log);
}

void AppletDrawText(unsigned short appletId, unsigned short endPointId, int x, int y,
    unsigned int size, unsigned int colour, const unsigned short *text)
{
    FILE *log = log_begin("AppletDrawText");
    fprintf(log, " %u %u %d %d %u %08X", appletId, endPointId, x, y, size, colour);
    log_text(log, text);
    log_end(log);
}

void AppletUpdateScreen(unsigned short appletId, unsigned short endPointId)
{
    FILE *log = log_begin("AppletUpdateScreen");
    fprintf(log, " %u %u", appletId, endPointId);
    log_end(log);
}

/* The device's side: each calls the registered callback when it covers the applet. */

void Strike7Device_Active(unsigned short appletId, unsigned short endPointId, unsigned int endPointType)
{
    if (m_active != NULL && (m_activeId == 0 || m_activeId == appletId))
        m_active(appletId, endPointId, endPointType);
}

void Strike7Device_Inactive(unsigned short appletId, unsigned short endPointId)
{
    if (m_inactive != NULL && (m_inactiveId == 0 || m_inactiveId == appletId))
        m_inactive(appletId, endPointId);
}

void Strike7Device_Reset(unsigned short appletId, unsigned short endPointId)
{
    if (m_reset != NULL && (m_resetId == 0 || m_resetId == appletId))
        m_reset(appletId, endPointId);
}

void Strike7Device_Touch(unsigned short appletId, unsigned short endPointId, unsigned int x, unsigned int y, int pressed)
{
    if (m_touch != NULL && (m_touchId == 0 || m_touchId == appletId))
        m_touch(appletId, endPointId, x, y, pressed);
}
