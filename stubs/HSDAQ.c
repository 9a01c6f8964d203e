/* Stand-in for the board's native driver HSDAQ.dll, built as HSDAQ.dll.so, and for the board
   behind it: each handle holds one board's state in memory, and no address or port is contacted.
   HS_GetSDKVersion returns the version packed as (major << 16) | minor. */
#include <stdbool.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <uchar.h>

#define SDK_MAJOR 2
#define SDK_MINOR 1
#define HS_ERR_UNKNOWN 1
#define HS_ERR_INVALID_HANDLE_VALUE 0x1300a
#define HS_ERR_INVALID_PARAMETER 0x1300c

typedef struct {
    char connType[8];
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
    { 0x1800a, u"Using ¡§WriteDOBit¡¨ to write the DO port after WriteDIO?" },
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
    strcpy(sdk_version, "2.1");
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
    strcpy(b->connType, type);
    return b;
}

int HS_Device_Release(Board *b)
{
    if (!b)
        return fail(HS_ERR_INVALID_HANDLE_VALUE);
    free(b);
    return 1;
}
