/* Stand-in for the board's native driver HSDAQ.dll, built as HSDAQ.dll.so, and for the board
   behind it: each handle holds one board's state in memory, and no address or port is contacted.
   HS_GetSDKVersion returns the version packed as (major << 16) | minor. */
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <uchar.h>

#define SDK_MAJOR 2
#define SDK_MINOR 1
#define HS_ERR_UNKNOWN 1
#define HS_ERR_INVALID_HANDLE_VALUE 0x1300a
#define HS_ERR_INVALID_PARAMETER 0x1300c
#define HS_ERR_MEMORY_INVALID_SIZE 0x14008
#define HS_ERR_DEVICE_OPEN_FAILED 0x17006
#define HS_ERR_IO_CHANNEL_OUT_OF_RANGE 0x18008
#define AI_CHANNELS 8
#define CHECK(b) if (!(b)) return fail(HS_ERR_INVALID_HANDLE_VALUE)
#define CHECK_CHANNEL(ch, count) if ((ch) < 0 || (ch) >= (count)) return fail(HS_ERR_IO_CHANNEL_OUT_OF_RANGE)

/* A value set with HS_SetConfig or HS_SetConfigString: stored, acted on by nothing. */
typedef struct Setting {
    struct Setting *next;
    int type, param, len;
    int64_t val;
    char *text;
} Setting;

/* The stand-in's log file: this header, then the raw codes. */
typedef struct {
    int32_t fileType, version;
    int16_t chCnt, pacerGain, triggerMode, transMethod;
    int64_t sampleRate;
    uint16_t gain[AI_CHANNELS];
    int16_t offset[AI_CHANNELS];
    uint32_t count;
    char date[16], time[16];
} LogHeader;

typedef struct {
    LogHeader header;
    uint32_t size;
    uint16_t *values;
} LogFile;

typedef struct {
    uint64_t dout;
    uint16_t gain[AI_CHANNELS];
    int16_t offset[AI_CHANNELS];
    Setting *settings;
    int16_t chCnt, pacerGain, triggerMode, transMethod, autoRun; /* chCnt 0: no scan parameters */
    int sampleRate;
    uint32_t targetCnt, totalCnt;
    bool scanning;
    uint16_t *held, *host; /* raw codes the board holds; raw codes waiting in the host buffer */
    uint32_t heldCnt, hostCnt;
    void (*callback)(uint32_t);
    FILE *log;
    LogHeader logHeader;
} Board;

static uint32_t last_error;

static const struct { uint32_t code; const char16_t *text; } messages[] = {
    { 0, u"No error" },
    { 1, u"Unknown" },
    { 0x13003, u"Unknown module" },
    { 0x13004, u"Invalid MAC/IP address or the device/service is error" },
    { 0x13006, u"The function is not supported by OS or device" },
    { 0x13007, u"Unable to find the module (Maybe it doesn't be opened)" },
    { 0x13009, u"The function has been repeatedly called" },
    { 0x1300a, u"Get the invalid handle value(Maybe it’s a null value)" },
    { 0x1300b, u"Device I/O error" },
    { 0x1300c, u"Invalid parameter" },
    { 0x1300d, u"The error occurs when loads SDK" },
    { 0x1300e, u"The error occurs when using memory" },
    { 0x14008, u"Invalid size of data" },
    { 0x15001, u"Invalid time value for watchdog" },
    { 0x15002, u"Undetected watchdog status, or the device is not supported" },
    { 0x15003, u"Base address of Watchdog is invalid, maybe it doesn’t be installed" },
    { 0x15004, u"OS for Watchdog error" },
    { 0x17001, u"Checksum error" },
    { 0x17002, u"ReadLine timeout" },
    { 0x17003, u"An unexpected response occurs" },
    { 0x17004, u"Input range exceeded" },
    { 0x17005, u"Input range exceeded" },
    { 0x17006, u"Open a device failed" },
    { 0x17008, u"The parameter value error" },
    { 0x17009, u"Data overflow from the driver or the device occurs" },
    { 0x1700A, u"Sending the command is failed" },
    { 0x1700B, u"Device connect status error when transfer data" },
    { 0x18001, u"The operation of the IO is not supported" },
    { 0x18002, u"The IO board type is an invalid value" },
    { 0x18003, u"The IO board slot index is an invalid value" },
    { 0x18004, u"The IO channel index is an invalid value" },
    { 0x18005, u"The IO gain index is an invalid value" },
    { 0x18006, u"The IO trigger mode setting is an invalid value" },
    { 0x18007, u"The IO value is out of range" },
    { 0x18008, u"The IO channel index is out of range" },
    { 0x1800a, u"Using \"WriteDOBit\" to write the DO port after WriteDIO?" },
    { 0x1800b, u"Duplicate calls the WriteAO function" },
    { 0x1800c, u"Set operational mode when triggering PWM" },
};

/* Records code as the last error; returns 0, the failing result of every call. */
static int fail(uint32_t code)
{
    last_error = code;
    return 0;
}

uint32_t HS_GetLastError(void) { return last_error; }
void HS_SetLastError(uint32_t code) { last_error = code; }
void HS_ClearLastError(void) { last_error = 0; }

/* Writes the text of code, UTF-16 with a closing NUL; an unknown code gets HS_ERR_UNKNOWN's text. */
void HS_GetErrorMessage(uint32_t code, char16_t *buffer)
{
    const char16_t *text = messages[HS_ERR_UNKNOWN].text;
    for (size_t i = 0; i < sizeof messages / sizeof messages[0]; i++)
        if (messages[i].code == code)
            text = messages[i].text;
    do *buffer++ = *text; while (*text++);
}

int HS_GetSDKVersion(char *sdk_version)
{
    sprintf(sdk_version, "%d.%d", SDK_MAJOR, SDK_MINOR);
    return (SDK_MAJOR << 16) | SDK_MINOR;
}

void HS_GetFirmwareVersion(Board *b, char *cpu_version)
{
    if (!b) { fail(HS_ERR_INVALID_HANDLE_VALUE); return; }
    strcpy(cpu_version, "HSDAQ stand-in firmware 1.03");
}

/* conn is "key=value,..."; connType must be PCIE, TSB or COM. */
Board *HS_Device_Create(const char *conn)
{
    char text[256], *save, *pair;
    const char *type = NULL;
    strncpy(text, conn ? conn : "", sizeof text - 1);
    text[sizeof text - 1] = 0;
    for (pair = strtok_r(text, ",", &save); pair; pair = strtok_r(NULL, ",", &save)) {
        char *value = strchr(pair, '=');
        if (value && (*value++ = 0, !strcasecmp(pair, "connType")))
            type = value;
    }
    if (!type || (strcasecmp(type, "PCIE") && strcasecmp(type, "TSB") && strcasecmp(type, "COM"))) {
        fail(HS_ERR_INVALID_PARAMETER);
        return NULL;
    }
    Board *b = calloc(1, sizeof *b);
    for (int ch = 0; ch < AI_CHANNELS; ch++) {
        b->gain[ch] = 30000 + 100 * ch;
        b->offset[ch] = 2 * ch - 7;
    }
    return b;
}

bool HS_StopLogger(Board *b);

int HS_Device_Release(Board *b)
{
    CHECK(b);
    if (b->log)
        HS_StopLogger(b);
    while (b->settings) {
        Setting *s = b->settings;
        b->settings = s->next;
        free(s->text);
        free(s);
    }
    free(b->held);
    free(b->host);
    free(b);
    return 1;
}

/* The board's power-on state: DO off, no scan, empty buffers; its configuration stays. */
void HS_Reboot(Board *b)
{
    if (!b) { fail(HS_ERR_INVALID_HANDLE_VALUE); return; }
    b->dout = 0;
    b->scanning = false;
    b->totalCnt = b->heldCnt = b->hostCnt = 0;
}

/* The one conversion between volts and the raw codes of the 16-bit, +-10 V inputs. */
static uint16_t volts_to_raw(double volts) { return (uint16_t)(32768 + volts * 3276.8 + 0.5); }
static float raw_to_volts(uint16_t raw) { return (raw - 32768) / 3276.8f; }

/* The stand-in's wiring: AI channel ch reads 5.0 V while DO bit ch is on, 0.0 V while it is off. */
static uint16_t ai_raw(Board *b, int ch) { return volts_to_raw(b->dout >> ch & 1 ? 5.0 : 0.0); }

bool HS_WriteDO(Board *b, uint64_t val)
{
    CHECK(b);
    b->dout = val;
    return true;
}

bool HS_WriteDOBit(Board *b, int ch, int val)
{
    CHECK(b);
    CHECK_CHANNEL(ch, 32);
    b->dout = val ? b->dout | 1ull << ch : b->dout & ~(1ull << ch);
    return true;
}

/* The DI lines are wired to the DO lines. */
bool HS_ReadDIO(Board *b, uint64_t *di, uint64_t *dout)
{
    CHECK(b);
    *di = *dout = b->dout;
    return true;
}

bool HS_ReadAI(Board *b, int ch, float *ai)
{
    CHECK(b);
    CHECK_CHANNEL(ch, AI_CHANNELS);
    *ai = raw_to_volts(ai_raw(b, ch));
    return true;
}

bool HS_ReadAIALL(Board *b, float *values)
{
    CHECK(b);
    for (int ch = 0; ch < AI_CHANNELS; ch++)
        values[ch] = raw_to_volts(ai_raw(b, ch));
    return true;
}

/* The board's setting for (type, param), made on first use; NULL when type is no ConfigCode. */
static Setting *setting(Board *b, int type, int param)
{
    Setting *s;
    if (type != 0 && type != 1 && type != 2 && type != 4) {
        fail(HS_ERR_INVALID_PARAMETER);
        return NULL;
    }
    for (s = b->settings; s; s = s->next)
        if (s->type == type && s->param == param)
            return s;
    s = calloc(1, sizeof *s);
    s->type = type;
    s->param = param;
    s->next = b->settings;
    return b->settings = s;
}

bool HS_SetConfig(Board *b, int type, int param, int64_t val)
{
    CHECK(b);
    Setting *s = setting(b, type, param);
    return s && (s->val = val, true);
}

bool HS_GetConfig(Board *b, int type, int param, int64_t *val)
{
    CHECK(b);
    Setting *s = setting(b, type, param);
    return s && (*val = s->val, true);
}

/* Stores up to *maxstr bytes of text, ending at its NUL. */
bool HS_SetConfigString(Board *b, int type, int param, const char *text, int *maxstr)
{
    CHECK(b);
    Setting *s = setting(b, type, param);
    if (!s)
        return false;
    s->len = strnlen(text, *maxstr);
    s->text = realloc(s->text, s->len + 1);
    memcpy(s->text, text, s->len);
    s->text[s->len] = 0;
    return true;
}

/* Copies the stored text with its NUL when it fits in *maxstr bytes; *maxstr becomes its length. */
bool HS_GetConfigString(Board *b, int type, int param, char *text, int *maxstr)
{
    CHECK(b);
    Setting *s = setting(b, type, param);
    if (!s)
        return false;
    bool fits = s->len < *maxstr;
    *maxstr = s->len;
    if (!fits)
        return fail(HS_ERR_MEMORY_INVALID_SIZE);
    memcpy(text, s->text ? s->text : "", s->len + 1);
    return true;
}

/* The board's fixed calibration of channel ch. */
bool HS_ReadGainOffset(Board *b, int ch, uint16_t *gain, int16_t *offset)
{
    CHECK(b);
    CHECK_CHANNEL(ch, AI_CHANNELS);
    *gain = b->gain[ch];
    *offset = b->offset[ch];
    return true;
}

static void append(uint16_t **buffer, uint32_t *count, const uint16_t *values, uint32_t n)
{
    *buffer = realloc(*buffer, (*count + n) * sizeof **buffer);
    memcpy(*buffer + *count, values, n * sizeof *values);
    *count += n;
}

/* Values reaching the host buffer; the callback learns how many now wait there. */
static void to_host(Board *b, const uint16_t *values, uint32_t n)
{
    append(&b->host, &b->hostCnt, values, n);
    if (b->log)
        b->logHeader.count += fwrite(values, sizeof *values, n, b->log);
    if (b->callback)
        b->callback(b->hostCnt);
}

bool HS_SetAIScanParam(Board *b, int16_t chCnt, int16_t pacerGain, int16_t triggerMode, int sampleRate,
                       uint32_t targetCnt, int16_t transMethod, int16_t autoRun)
{
    CHECK(b);
    CHECK_CHANNEL(chCnt - 1, AI_CHANNELS);
    if (sampleRate <= 0 || targetCnt == 0)
        return fail(HS_ERR_INVALID_PARAMETER);
    b->chCnt = chCnt;
    b->pacerGain = pacerGain;
    b->triggerMode = triggerMode;
    b->sampleRate = sampleRate;
    b->targetCnt = targetCnt;
    b->transMethod = transMethod;
    b->autoRun = autoRun;
    return true;
}

bool HS_GetAIScanParam(Board *b, int16_t *chCnt, int16_t *pacerGain, int16_t *triggerMode, int *sampleRate,
                       uint32_t *targetCnt, int16_t *transMethod, int16_t *autoRun)
{
    CHECK(b);
    *chCnt = b->chCnt;
    *pacerGain = b->pacerGain;
    *triggerMode = b->triggerMode;
    *sampleRate = b->sampleRate;
    *targetCnt = b->targetCnt;
    *transMethod = b->transMethod;
    *autoRun = b->autoRun;
    return true;
}

/* Software start: targetCnt samples of chCnt channels at once, channel-interleaved, as raw codes,
   straight to the host buffer with DataTransMethod 0, else held until HS_TransmitDataCmd. */
bool HS_StartAIScan(Board *b)
{
    CHECK(b);
    if (!b->chCnt)
        return fail(HS_ERR_INVALID_PARAMETER);
    uint32_t n = b->targetCnt * b->chCnt;
    uint16_t *values = malloc(n * sizeof *values);
    for (uint32_t i = 0; i < n; i++)
        values[i] = ai_raw(b, i % b->chCnt);
    b->scanning = true;
    b->totalCnt = n;
    if (b->transMethod == 0)
        to_host(b, values, n);
    else
        append(&b->held, &b->heldCnt, values, n);
    free(values);
    return true;
}

bool HS_TransmitDataCmd(Board *b)
{
    CHECK(b);
    if (b->heldCnt)
        to_host(b, b->held, b->heldCnt);
    b->heldCnt = 0;
    return true;
}

bool HS_StopAIScan(Board *b)
{
    CHECK(b);
    b->scanning = false;
    return true;
}

bool HS_GetAIBufferStatus(Board *b, uint16_t *status, uint32_t *count)
{
    CHECK(b);
    *status = b->scanning;
    *count = b->hostCnt;
    return true;
}

bool HS_GetTotalSamplingStatus(Board *b, uint32_t *totalReadCnt, uint32_t *triggerStatus)
{
    CHECK(b);
    *totalReadCnt = b->totalCnt;
    *triggerStatus = b->scanning;
    return true;
}

/* Takes up to size values from the host buffer, oldest first, as raw codes or as volts. */
static uint32_t take(Board *b, uint16_t *raw, float *volts, uint32_t size)
{
    uint32_t n = size < b->hostCnt ? size : b->hostCnt;
    for (uint32_t i = 0; i < n; i++)
        if (raw)
            raw[i] = b->host[i];
        else
            volts[i] = raw_to_volts(b->host[i]);
    b->hostCnt -= n;
    memmove(b->host, b->host + n, b->hostCnt * sizeof *b->host);
    return n;
}

uint32_t HS_GetAIBufferHex(Board *b, uint16_t *buffer, uint32_t size)
{
    CHECK(b);
    return take(b, buffer, NULL, size);
}

uint32_t HS_GetAIBuffer(Board *b, float *buffer, uint32_t size)
{
    CHECK(b);
    return take(b, NULL, buffer, size);
}

bool HS_ClearAIBuff(Board *b)
{
    CHECK(b);
    b->hostCnt = 0;
    return true;
}

/* One callback per board. */
uint16_t HS_SetEventCallback(Board *b, uint16_t eventType, uint16_t eventParam, void (*callback)(uint32_t), void *param)
{
    CHECK(b);
    b->callback = callback;
    return 1;
}

/* Logs every value that reaches the host buffer from now on; interval is not used. */
bool HS_StartLogger(Board *b, const char *path, int interval, int fileType)
{
    CHECK(b);
    if (b->log)
        HS_StopLogger(b);
    FILE *f = fopen(path, "wb");
    if (!f)
        return fail(HS_ERR_DEVICE_OPEN_FAILED);
    LogHeader *h = &b->logHeader;
    time_t now = time(NULL);
    struct tm local;
    localtime_r(&now, &local);
    *h = (LogHeader){ fileType, 1, b->chCnt, b->pacerGain, b->triggerMode, b->transMethod, b->sampleRate };
    memcpy(h->gain, b->gain, sizeof h->gain);
    memcpy(h->offset, b->offset, sizeof h->offset);
    strftime(h->date, sizeof h->date, "%Y/%m/%d", &local);
    strftime(h->time, sizeof h->time, "%H:%M:%S", &local);
    fwrite(h, sizeof *h, 1, f);
    b->log = f;
    return true;
}

/* Writes the final header, with the number of values, and closes the file. */
bool HS_StopLogger(Board *b)
{
    CHECK(b);
    if (!b->log)
        return fail(HS_ERR_INVALID_PARAMETER);
    fseek(b->log, 0, SEEK_SET);
    fwrite(&b->logHeader, sizeof b->logHeader, 1, b->log);
    fclose(b->log);
    b->log = NULL;
    return true;
}

LogFile *HS_LogFile_Open(const char *path)
{
    FILE *f = fopen(path, "rb");
    LogFile *l = calloc(1, sizeof *l);
    if (!f || fread(&l->header, sizeof l->header, 1, f) != 1) {
        if (f)
            fclose(f);
        free(l);
        fail(HS_ERR_DEVICE_OPEN_FAILED);
        return NULL;
    }
    l->values = malloc(l->header.count * sizeof *l->values);
    l->header.count = fread(l->values, sizeof *l->values, l->header.count, f);
    fseek(f, 0, SEEK_END);
    l->size = ftell(f);
    fclose(f);
    return l;
}

int HS_LogFile_Close(LogFile *l)
{
    CHECK(l);
    free(l->values);
    free(l);
    return 1;
}

int HS_GetLogFileInfo(LogFile *l, uint32_t *size, int *fileType, int *version)
{
    CHECK(l);
    *size = l->size;
    *fileType = l->header.fileType;
    *version = l->header.version;
    return 1;
}

int HS_GetLogFile_AIScanConfigInfo(LogFile *l, int16_t *chCnt, int16_t *pacerGain, int16_t *triggerMode,
                                   int64_t *sampleRate, int16_t *transMethod)
{
    CHECK(l);
    *chCnt = l->header.chCnt;
    *pacerGain = l->header.pacerGain;
    *triggerMode = l->header.triggerMode;
    *sampleRate = l->header.sampleRate;
    *transMethod = l->header.transMethod;
    return 1;
}

int HS_GetLogFile_GainOffset(LogFile *l, int ch, int16_t *gain, int16_t *offset)
{
    CHECK(l);
    CHECK_CHANNEL(ch, AI_CHANNELS);
    *gain = l->header.gain[ch];
    *offset = l->header.offset[ch];
    return 1;
}

int HS_GetLogFile_AIScanSampleInfo(LogFile *l, uint32_t *count, char *date, char *time)
{
    CHECK(l);
    *count = l->header.count;
    strcpy(date, l->header.date);
    strcpy(time, l->header.time);
    return 1;
}

/* Copies at most count values from value start on, as raw codes or as volts; returns how many. */
static uint32_t logged(LogFile *l, int start, uint32_t count, uint32_t *raw, float *volts)
{
    CHECK(l);
    uint32_t n = 0;
    for (; start >= 0 && start + n < l->header.count && n < count; n++)
        if (raw)
            raw[n] = l->values[start + n];
        else
            volts[n] = raw_to_volts(l->values[start + n]);
    return n;
}

uint32_t HS_GetLogFile_AIData(LogFile *l, int start, uint32_t count, float *data)
{
    return logged(l, start, count, NULL, data);
}

uint32_t HS_GetLogFile_AIDataHex(LogFile *l, int start, uint32_t count, uint32_t *data)
{
    return logged(l, start, count, data, NULL);
}
