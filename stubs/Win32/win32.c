/*
 * Stand-in for the Windows API (User32, Gdi32, Kernel32, Advapi32, Wtsapi32 and the HTML Help
 * control). Windows is the host operating system of the library, not something built here; this
 * file gives the library's DllImports a small simulated machine instead, with all state kept in
 * the calling process.
 *
 * Build (from the repository root):
 *   gcc -shared -fPIC -O2 -o libwin32stub.so stubs/Win32/win32.c
 *
 * Mapped in place of the Windows DLLs by Matrox.PowerDesk.dll.config (Mono <dllmap> lines).
 *
 * The simulated machine:
 *   - one display adapter, PCI\VEN_102B&DEV_0527&SUBSYS_0A1E102B&REV_03, with three displays:
 *       \\.\DISPLAY1  attached, primary   1280x1024x32 @60 Hz at (0,0)
 *       \\.\DISPLAY2  attached            1280x1024x32 @60 Hz at (1280,0)
 *       \\.\DISPLAY3  detached (a TV)     registry mode 0x0, registry position (2560,0)
 *     plus one mirroring pseudo-device \\.\DISPLAYV1 (StateFlags 8) that callers skip;
 *   - one monitor per display (EnumDisplayDevices with the display name, index 0);
 *   - mode lists per monitor, a longer raw list (EDS_RAWMODE), current and registry modes;
 *   - a taskbar strip 30 pixels high along the top of the primary display (work area);
 *   - a small table of windows owned by the calling process, and a taskbar owned by another;
 *   - a process token whose shutdown privilege can be enabled; ExitWindowsEx only records;
 *   - WM_DISPLAYCHANGE sent to the session-notification window once a display change is applied.
 *
 * Marshalling under Mono: CharSet.Auto is ANSI (char*, 1-byte ByValTStr), CharSet.Unicode is
 * UTF-16 (uint16_t here; wchar_t is 4 bytes on Linux). A C# bool is a 4-byte BOOL. Handles are
 * pointer-sized (intptr_t). Mono reads "last error" from errno after a SetLastError import, so
 * those functions put the Windows error code in errno.
 *
 * Test-only exports, prefixed Stub: StubReset (which keeps the registered window),
 * StubGetExitWindowsRequest, StubGetSessionNotificationWindow, StubGetLastHtmlHelp.
 */

#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

typedef int32_t BOOL;
#define TRUE 1
#define FALSE 0

/* ------------------------------------------------------------------------------------------ */
/* Structures, laid out as the C# declarations marshal them under Mono.                        */
/* ------------------------------------------------------------------------------------------ */

typedef struct { int32_t x, y; } POINTL;
typedef struct { int32_t left, top, right, bottom; } RECT;

/* DEVMODE, ANSI (CharSet.Auto): 156 bytes. */
typedef struct {
    char dmDeviceName[32];
    int16_t dmSpecVersion;
    int16_t dmDriverVersion;
    int16_t dmSize;
    int16_t dmDriverExtra;
    int32_t dmFields;
    union {
        struct { int16_t dmOrientation, dmPaperSize, dmPaperLength, dmPaperWidth; } printer;
        POINTL dmPosition;
    } u;
    int16_t dmScale;
    int16_t dmCopies;
    int16_t dmDefaultSource;
    int16_t dmPrintQuality;
    int16_t dmColor;
    int16_t dmDuplex;
    int16_t dmYResolution;
    int16_t dmTTOption;
    int16_t dmCollate;
    char dmFormName[32];
    int16_t dmLogPixels;
    int32_t dmBitsPerPel;
    int32_t dmPelsWidth;
    int32_t dmPelsHeight;
    int32_t dmDisplayFlags;
    int32_t dmDisplayFrequency;
    int32_t dmICMMethod;
    int32_t dmICMIntent;
    int32_t dmMediaType;
    int32_t dmDitherType;
    int32_t dmReserved1;
    int32_t dmReserved2;
    int32_t dmPanningWidth;
    int32_t dmPanningHeight;
} DEVMODEA;

_Static_assert(offsetof(DEVMODEA, dmFields) == 40, "DEVMODE dmFields");
_Static_assert(offsetof(DEVMODEA, u) == 44, "DEVMODE union");
_Static_assert(offsetof(DEVMODEA, dmFormName) == 70, "DEVMODE dmFormName");
_Static_assert(offsetof(DEVMODEA, dmBitsPerPel) == 104, "DEVMODE dmBitsPerPel");
_Static_assert(offsetof(DEVMODEA, dmDisplayFrequency) == 120, "DEVMODE dmDisplayFrequency");
_Static_assert(sizeof(DEVMODEA) == 156, "DEVMODE size");

/* DISPLAY_DEVICE, Unicode: 840 bytes. */
typedef struct {
    int32_t cb;
    uint16_t DeviceName[32];
    uint16_t DeviceString[128];
    int32_t StateFlags;
    uint16_t DeviceID[128];
    uint16_t DeviceKey[128];
} DISPLAY_DEVICEW;

_Static_assert(offsetof(DISPLAY_DEVICEW, StateFlags) == 324, "DISPLAY_DEVICE StateFlags");
_Static_assert(offsetof(DISPLAY_DEVICEW, DeviceID) == 328, "DISPLAY_DEVICE DeviceID");
_Static_assert(sizeof(DISPLAY_DEVICEW) == 840, "DISPLAY_DEVICE size");

typedef struct {
    int32_t cbSize;
    RECT rcMonitor;
    RECT rcWork;
    int32_t dwFlags;
} MONITORINFO;                         /* 40 bytes */

typedef struct {
    MONITORINFO info;
    char szDevice[32];
} MONITORINFOEXA;                      /* 72 bytes (ANSI) */

typedef struct { int32_t LowPart, HighPart; } LUID;
typedef struct { LUID Luid; int32_t Attributes; } LUID_AND_ATTRIBUTES;
typedef struct { int32_t PrivilegeCount; LUID_AND_ATTRIBUTES Privileges[1]; } TOKEN_PRIVILEGES;

typedef struct {
    int32_t nLength;
    void *lpSecurityDescriptor;
    int32_t bInheritHandle;
} SECURITY_ATTRIBUTES;

/* Absolute SECURITY_DESCRIPTOR as Windows lays it out (40 bytes on 64-bit). */
typedef struct {
    uint8_t Revision;
    uint8_t Sbz1;
    uint16_t Control;
    void *Owner;
    void *Group;
    void *Sacl;
    void *Dacl;
} SECURITY_DESCRIPTOR;

/* ------------------------------------------------------------------------------------------ */
/* Constants.                                                                                  */
/* ------------------------------------------------------------------------------------------ */

#define DISPLAY_DEVICE_ATTACHED_TO_DESKTOP 0x00000001
#define DISPLAY_DEVICE_PRIMARY_DEVICE      0x00000004
#define DISPLAY_DEVICE_MIRRORING_DRIVER    0x00000008
#define DISPLAY_DEVICE_VGA_COMPATIBLE      0x00000010
#define DISPLAY_DEVICE_ACTIVE              0x00000001 /* monitor */
#define DISPLAY_DEVICE_ATTACHED            0x00000002 /* monitor */

#define ENUM_CURRENT_SETTINGS  (-1)
#define ENUM_REGISTRY_SETTINGS (-2)
#define EDS_RAWMODE            0x00000002

#define DM_POSITION         0x00000020
#define DM_BITSPERPEL       0x00040000
#define DM_PELSWIDTH        0x00080000
#define DM_PELSHEIGHT       0x00100000
#define DM_DISPLAYFLAGS     0x00200000
#define DM_DISPLAYFREQUENCY 0x00400000

#define CDS_UPDATEREGISTRY      0x00000001
#define CDS_TEST                0x00000002
#define CDS_FULLSCREEN          0x00000004
#define CDS_GLOBAL              0x00000008
#define CDS_SET_PRIMARY         0x00000010
#define CDS_VIDEOPARAMETERS     0x00000020
#define CDS_ENABLE_UNSAFE_MODES 0x00000100
#define CDS_DISABLE_UNSAFE_MODES 0x00000200
#define CDS_NORESET             0x10000000
#define CDS_RESET_EX            0x20000000
#define CDS_RESET               0x40000000
#define CDS_KNOWN (CDS_UPDATEREGISTRY | CDS_TEST | CDS_FULLSCREEN | CDS_GLOBAL | CDS_SET_PRIMARY | \
                   CDS_VIDEOPARAMETERS | CDS_ENABLE_UNSAFE_MODES | CDS_DISABLE_UNSAFE_MODES | \
                   CDS_NORESET | CDS_RESET_EX | CDS_RESET)

#define DISP_CHANGE_SUCCESSFUL  0
#define DISP_CHANGE_RESTART     1
#define DISP_CHANGE_FAILED     (-1)
#define DISP_CHANGE_BADMODE    (-2)
#define DISP_CHANGE_NOTUPDATED (-3)
#define DISP_CHANGE_BADFLAGS   (-4)
#define DISP_CHANGE_BADPARAM   (-5)

#define MONITOR_DEFAULTTONULL    0
#define MONITOR_DEFAULTTOPRIMARY 1
#define MONITOR_DEFAULTTONEAREST 2
#define MONITORINFOF_PRIMARY     1

#define TASKBAR_HEIGHT 30

#define ERROR_SUCCESS               0
#define ERROR_FILE_NOT_FOUND        2
#define ERROR_PATH_NOT_FOUND        3
#define ERROR_ACCESS_DENIED         5
#define ERROR_INVALID_HANDLE        6
#define ERROR_GEN_FAILURE           31
#define ERROR_FILE_EXISTS           80
#define ERROR_INVALID_PARAMETER     87
#define ERROR_ALREADY_EXISTS        183
#define ERROR_NOT_ALL_ASSIGNED      1300
#define ERROR_NO_SUCH_PRIVILEGE     1313
#define ERROR_PRIVILEGE_NOT_HELD    1314
#define ERROR_UNKNOWN_REVISION      1305
#define RPC_S_SERVER_UNAVAILABLE    1722

#define TOKEN_ADJUST_PRIVILEGES 0x0020
#define SE_PRIVILEGE_ENABLED    0x00000002
#define SE_PRIVILEGE_REMOVED    0x00000004
#define SE_SHUTDOWN_PRIVILEGE   19

#define SECURITY_DESCRIPTOR_REVISION 1
#define SE_DACL_PRESENT   0x0004
#define SE_DACL_DEFAULTED 0x0008

#define GENERIC_READ      0x80000000u
#define GENERIC_WRITE     0x40000000u
#define GENERIC_ALL       0x10000000u
#define FILE_READ_DATA    0x0001u
#define FILE_WRITE_DATA   0x0002u
#define FILE_APPEND_DATA  0x0004u

#define CREATE_NEW        1
#define CREATE_ALWAYS     2
#define OPEN_EXISTING     3
#define OPEN_ALWAYS       4
#define TRUNCATE_EXISTING 5

#define EWX_SHUTDOWN 0x01
#define EWX_REBOOT   0x02
#define EWX_POWEROFF 0x08
#define EWX_RESTARTAPPS 0x40

#define HH_DISPLAY_TOPIC 0x0000

#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define CURRENT_PROCESS_PSEUDO_HANDLE ((intptr_t)-1)

/* Handle ranges, kept apart so CloseHandle knows what it closes. */
#define FILE_HANDLE_BASE  ((intptr_t)0x40000)
#define TOKEN_HANDLE_BASE ((intptr_t)0x50000)
#define MAX_TOKENS 64
#define MONITOR_HANDLE_BASE ((intptr_t)0x10001)
#define DESKTOP_WINDOW    ((intptr_t)0x00010010)
#define HELP_WINDOW       ((intptr_t)0x00030010)

/* ------------------------------------------------------------------------------------------ */
/* The simulated machine.                                                                      */
/* ------------------------------------------------------------------------------------------ */

#define ADAPTER_STRING "Triple-Head PCI Display Adapter"
#define ADAPTER_ID     "PCI\\VEN_102B&DEV_0527&SUBSYS_0A1E102B&REV_03"
#define VIDEO_KEY      "\\Registry\\Machine\\System\\CurrentControlSet\\Control\\Video\\{7F3A21C4-5B6D-4E8F-9A0B-1C2D3E4F5A6B}\\"
#define MONITOR_CLASS  "{4D36E96E-E325-11CE-BFC1-08002BE10318}"
#define MONITOR_KEY    "\\Registry\\Machine\\System\\CurrentControlSet\\Control\\Class\\" MONITOR_CLASS "\\"

#define NUM_DISPLAYS 3

typedef struct { int32_t w, h, bpp, freq; } MODE;

typedef struct { int32_t w, h, bpp, freq, x, y; } SETTING;

typedef struct {
    const char *name;
    const char *key;
    const char *monitor_name;
    const char *monitor_string;
    const char *monitor_id;
    const char *monitor_key;
    int tv;                 /* which mode lists */
    int attached;
    SETTING cur;            /* valid while attached */
    SETTING reg;            /* registry settings, w = h = 0 means detached */
    int pending;            /* registry staged with CDS_NORESET, not applied yet */
} DISPLAY;

static const struct {
    const char *name, *key, *monitor_name, *monitor_string, *monitor_id, *monitor_key;
    int tv;
} display_spec[NUM_DISPLAYS] = {
    { "\\\\.\\DISPLAY1", VIDEO_KEY "0000", "\\\\.\\DISPLAY1\\Monitor0", "Plug and Play Monitor",
      "MONITOR\\SIM1901\\" MONITOR_CLASS "\\0000", MONITOR_KEY "0000", 0 },
    { "\\\\.\\DISPLAY2", VIDEO_KEY "0001", "\\\\.\\DISPLAY2\\Monitor0", "Plug and Play Monitor",
      "MONITOR\\SIM1901\\" MONITOR_CLASS "\\0001", MONITOR_KEY "0001", 0 },
    { "\\\\.\\DISPLAY3", VIDEO_KEY "0002", "\\\\.\\DISPLAY3\\Monitor0", "TV Output",
      "MONITOR\\SIMTV00\\" MONITOR_CLASS "\\0002", MONITOR_KEY "0002", 1 },
};

#define MIRROR_NAME   "\\\\.\\DISPLAYV1"
#define MIRROR_STRING "Mirror Display Driver"
#define MIRROR_ID     "ROOT\\DISPLAY\\0000"
#define MIRROR_KEY    "\\Registry\\Machine\\System\\CurrentControlSet\\Control\\Video\\{0E1F2A3B-4C5D-4E6F-8091-A2B3C4D5E6F7}\\0000"

/* Mode lists: [tv][raw]. */
#define MAX_MODES 128
static MODE mode_list[2][2][MAX_MODES];
static int mode_count[2][2];

static DISPLAY displays[NUM_DISPLAYS];
static int primary;                    /* index into displays */
static int pending_primary;            /* -1 when none */
static POINTL cursor;

/* Process token and shutdown privilege. */
static int32_t token_access[MAX_TOKENS]; /* 0 = free, else access mask | 0x80000000 marker */
static int shutdown_privilege_enabled;

/* Records for the tests. */
static int32_t exit_count;
static int32_t exit_last_flags = -1;
static int32_t exit_last_granted;
static intptr_t session_window;        /* kept by StubReset: the window belongs to the process */
static int32_t help_count;
static char help_file[1024];
static char help_topic[1024];

static int inited;
static pthread_mutex_t lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

static void add_mode(int tv, int raw, int32_t w, int32_t h, int32_t bpp, int32_t freq)
{
    if (mode_count[tv][raw] < MAX_MODES) {
        MODE m = { w, h, bpp, freq };
        mode_list[tv][raw][mode_count[tv][raw]++] = m;
    }
}

static void build_mode_lists(void)
{
    static const int32_t bpps[] = { 8, 16, 32 };
    /* Monitor of DISPLAY1 and DISPLAY2: up to 1600x1200, 60/75/85 Hz (no 85 Hz at 1600x1200). */
    static const int32_t crt_res[][2] = {
        { 640, 480 }, { 800, 600 }, { 1024, 768 }, { 1152, 864 }, { 1280, 960 }, { 1280, 1024 },
        { 1600, 1200 }, { 1920, 1080 }, { 1920, 1200 }, { 2048, 1536 },
    };
    static const int32_t crt_freq[] = { 60, 75, 85 };
    /* The TV: 640x480, 800x600, 1024x768 at 60 Hz; raw adds 50 Hz and the video sizes. */
    static const int32_t tv_res[][2] = {
        { 640, 480 }, { 720, 480 }, { 720, 576 }, { 800, 600 }, { 1024, 768 },
    };
    static const int32_t tv_freq[] = { 50, 60 };
    size_t b, r, f;

    memset(mode_count, 0, sizeof(mode_count));
    for (b = 0; b < 3; b++)
        for (r = 0; r < sizeof(crt_res) / sizeof(crt_res[0]); r++)
            for (f = 0; f < 3; f++) {
                int32_t w = crt_res[r][0], h = crt_res[r][1], hz = crt_freq[f];
                add_mode(0, 1, w, h, bpps[b], hz);
                if (w <= 1600 && h <= 1200 && !(w == 1600 && hz == 85))
                    add_mode(0, 0, w, h, bpps[b], hz);
            }
    for (b = 0; b < 3; b++)
        for (r = 0; r < sizeof(tv_res) / sizeof(tv_res[0]); r++)
            for (f = 0; f < 2; f++) {
                int32_t w = tv_res[r][0], h = tv_res[r][1], hz = tv_freq[f];
                add_mode(1, 1, w, h, bpps[b], hz);
                if (hz == 60 && w != 720)
                    add_mode(1, 0, w, h, bpps[b], hz);
            }
}

static void reset_machine(void)
{
    int i;
    build_mode_lists();
    for (i = 0; i < NUM_DISPLAYS; i++) {
        DISPLAY *d = &displays[i];
        memset(d, 0, sizeof(*d));
        d->name = display_spec[i].name;
        d->key = display_spec[i].key;
        d->monitor_name = display_spec[i].monitor_name;
        d->monitor_string = display_spec[i].monitor_string;
        d->monitor_id = display_spec[i].monitor_id;
        d->monitor_key = display_spec[i].monitor_key;
        d->tv = display_spec[i].tv;
    }
    {
        SETTING s1 = { 1280, 1024, 32, 60, 0, 0 };
        SETTING s2 = { 1280, 1024, 32, 60, 1280, 0 };
        SETTING s3 = { 0, 0, 32, 60, 2560, 0 };
        displays[0].attached = 1; displays[0].cur = s1; displays[0].reg = s1;
        displays[1].attached = 1; displays[1].cur = s2; displays[1].reg = s2;
        displays[2].attached = 0; displays[2].reg = s3;
    }
    primary = 0;
    pending_primary = -1;
    cursor.x = 640;
    cursor.y = 512;
    memset(token_access, 0, sizeof(token_access));
    shutdown_privilege_enabled = 0;
    exit_count = 0;
    exit_last_flags = -1;
    exit_last_granted = 0;
    help_count = 0;
    help_file[0] = 0;
    help_topic[0] = 0;
    inited = 1;
}

static void enter(void)
{
    pthread_mutex_lock(&lock);
    if (!inited)
        reset_machine();
}

static void leave(void)
{
    pthread_mutex_unlock(&lock);
}

static void set_error(int32_t code)
{
    errno = code;
}

/* ------------------------------------------------------------------------------------------ */
/* Helpers.                                                                                    */
/* ------------------------------------------------------------------------------------------ */

static void put_w(uint16_t *dst, size_t cap, const char *src)
{
    size_t i = 0;
    if (cap == 0)
        return;
    for (; src[i] && i + 1 < cap; i++)
        dst[i] = (uint8_t)src[i];
    dst[i] = 0;
}

static void put_a(char *dst, size_t cap, const char *src)
{
    size_t i = 0;
    if (cap == 0)
        return;
    for (; src[i] && i + 1 < cap; i++)
        dst[i] = src[i];
    dst[i] = 0;
}

/* Case-insensitive compare of a UTF-16 string with an ASCII one. */
static int eq_w(const uint16_t *a, const char *b)
{
    size_t i = 0;
    for (;; i++) {
        uint16_t ca = a[i];
        unsigned char cb = (unsigned char)b[i];
        if (ca >= 'a' && ca <= 'z') ca -= 32;
        if (cb >= 'a' && cb <= 'z') cb -= 32;
        if (ca != cb)
            return 0;
        if (ca == 0)
            return 1;
    }
}

static int find_display_a(const char *name)
{
    int i;
    if (!name)
        return -1;
    for (i = 0; i < NUM_DISPLAYS; i++)
        if (strcasecmp(name, displays[i].name) == 0)
            return i;
    return -1;
}

static int find_display_w(const uint16_t *name)
{
    int i;
    if (!name)
        return -1;
    for (i = 0; i < NUM_DISPLAYS; i++)
        if (eq_w(name, displays[i].name))
            return i;
    return -1;
}

static RECT area_of(const DISPLAY *d)
{
    RECT r = { d->cur.x, d->cur.y, d->cur.x + d->cur.w, d->cur.y + d->cur.h };
    return r;
}

static RECT work_area_of(int i)
{
    RECT r = area_of(&displays[i]);
    if (i == primary)
        r.top += TASKBAR_HEIGHT;
    return r;
}

static int32_t clamp32(int32_t v, int32_t lo, int32_t hi)
{
    return v < lo ? lo : (v > hi ? hi : v);
}

/* Squared distance from a point to a rectangle (0 inside; right and bottom exclusive). */
static int64_t dist2_point_rect(int32_t x, int32_t y, RECT r)
{
    int64_t dx = 0, dy = 0;
    if (x < r.left) dx = r.left - x; else if (x >= r.right) dx = x - (r.right - 1);
    if (y < r.top) dy = r.top - y; else if (y >= r.bottom) dy = y - (r.bottom - 1);
    return dx * dx + dy * dy;
}

/* Keeps the cursor inside the union of the attached display areas. */
static void clamp_cursor(void)
{
    int i, best = -1;
    int64_t best_d = 0;
    for (i = 0; i < NUM_DISPLAYS; i++) {
        int64_t dd;
        if (!displays[i].attached)
            continue;
        dd = dist2_point_rect(cursor.x, cursor.y, area_of(&displays[i]));
        if (best < 0 || dd < best_d) {
            best = i;
            best_d = dd;
        }
    }
    if (best >= 0 && best_d > 0) {
        RECT r = area_of(&displays[best]);
        cursor.x = clamp32(cursor.x, r.left, r.right - 1);
        cursor.y = clamp32(cursor.y, r.top, r.bottom - 1);
    }
}

/* As Windows does, the primary display sits at (0,0): shift the attached displays. */
static void normalise_layout(void)
{
    int i;
    int32_t dx, dy;
    if (!displays[primary].attached)
        return;
    dx = -displays[primary].cur.x;
    dy = -displays[primary].cur.y;
    if (dx || dy) {
        for (i = 0; i < NUM_DISPLAYS; i++)
            if (displays[i].attached) {
                displays[i].cur.x += dx;
                displays[i].cur.y += dy;
            }
        cursor.x += dx;
        cursor.y += dy;
    }
    clamp_cursor();
}

static void fill_devmode(DEVMODEA *dm, const DISPLAY *d, int32_t w, int32_t h, int32_t bpp,
                         int32_t freq, int with_position, int32_t x, int32_t y)
{
    memset(dm, 0, sizeof(*dm));
    put_a(dm->dmDeviceName, sizeof(dm->dmDeviceName), d->name);
    dm->dmSpecVersion = 0x0401;
    dm->dmDriverVersion = 0x0001;
    dm->dmSize = (int16_t)sizeof(DEVMODEA);
    dm->dmDriverExtra = 0;
    dm->dmFields = DM_BITSPERPEL | DM_PELSWIDTH | DM_PELSHEIGHT | DM_DISPLAYFLAGS | DM_DISPLAYFREQUENCY;
    if (with_position) {
        dm->dmFields |= DM_POSITION;
        dm->u.dmPosition.x = x;
        dm->u.dmPosition.y = y;
    }
    dm->dmBitsPerPel = bpp;
    dm->dmPelsWidth = w;
    dm->dmPelsHeight = h;
    dm->dmDisplayFrequency = freq;
}

/*
 * Works out the settings a DEVMODE asks for on a display: the fields named in dmFields replace
 * the display's current settings (or its registry settings when detached). Size, depth and
 * frequency must form a listed mode; an unnamed depth or frequency is taken from the base when
 * the list has it, otherwise from the list. A 0x0 size is a detach request (*detach = 1).
 */
static int resolve_mode(const DISPLAY *d, const DEVMODEA *dm, int allow_raw, SETTING *out, int *detach)
{
    SETTING base;
    int32_t fields = dm->dmFields;
    int strict_bpp = 0, strict_freq = 0;
    int tv = d->tv, raw = allow_raw ? 1 : 0;
    int i, best = -1, best_score = -1;

    if (d->attached) {
        base = d->cur;
    } else {
        base = d->reg;
        if (base.bpp <= 0) base.bpp = 32;
        if (base.freq <= 1) base.freq = 60;
    }
    if (fields & DM_PELSWIDTH) base.w = dm->dmPelsWidth;
    if (fields & DM_PELSHEIGHT) base.h = dm->dmPelsHeight;
    if ((fields & DM_BITSPERPEL) && dm->dmBitsPerPel > 0) {
        base.bpp = dm->dmBitsPerPel;
        strict_bpp = 1;
    }
    if ((fields & DM_DISPLAYFREQUENCY) && dm->dmDisplayFrequency > 1) {
        base.freq = dm->dmDisplayFrequency;
        strict_freq = 1;
    }
    if (fields & DM_POSITION) {
        base.x = dm->u.dmPosition.x;
        base.y = dm->u.dmPosition.y;
    }
    *detach = 0;
    if (base.w == 0 && base.h == 0) {
        *detach = 1;
        *out = base;
        return DISP_CHANGE_SUCCESSFUL;
    }
    if (base.w <= 0 || base.h <= 0)
        return DISP_CHANGE_BADMODE;

    for (i = 0; i < mode_count[tv][raw]; i++) {
        const MODE *m = &mode_list[tv][raw][i];
        int score;
        if (m->w != base.w || m->h != base.h)
            continue;
        if (strict_bpp && m->bpp != base.bpp)
            continue;
        if (strict_freq && m->freq != base.freq)
            continue;
        /* Prefer the base depth, then the base frequency, then the deeper mode. */
        score = (m->bpp == base.bpp ? 4 : 0) + (m->freq == base.freq ? 2 : 0);
        if (score > best_score ||
            (score == best_score && m->bpp > mode_list[tv][raw][best].bpp)) {
            best = i;
            best_score = score;
        }
    }
    if (best < 0)
        return DISP_CHANGE_BADMODE;
    base.bpp = mode_list[tv][raw][best].bpp;
    base.freq = mode_list[tv][raw][best].freq;
    *out = base;
    return DISP_CHANGE_SUCCESSFUL;
}

/* Puts settings on the display now: attach, change or detach. The primary cannot detach. */
static int apply_setting(int i, const SETTING *s, int detach)
{
    DISPLAY *d = &displays[i];
    if (detach) {
        if (i == primary)
            return DISP_CHANGE_FAILED;
        d->attached = 0;
        return DISP_CHANGE_SUCCESSFUL;
    }
    d->cur = *s;
    d->attached = 1;
    return DISP_CHANGE_SUCCESSFUL;
}

/* Applies a display's registry settings (the mode checked against the full list). */
static int apply_registry(int i)
{
    DISPLAY *d = &displays[i];
    DEVMODEA dm;
    SETTING s;
    int detach, rc;

    d->pending = 0;
    if (d->reg.w == 0 || d->reg.h == 0)
        return apply_setting(i, &d->reg, 1);
    memset(&dm, 0, sizeof(dm));
    dm.dmSize = sizeof(dm);
    dm.dmFields = DM_PELSWIDTH | DM_PELSHEIGHT | DM_BITSPERPEL | DM_DISPLAYFREQUENCY | DM_POSITION;
    dm.dmPelsWidth = d->reg.w;
    dm.dmPelsHeight = d->reg.h;
    dm.dmBitsPerPel = d->reg.bpp;
    dm.dmDisplayFrequency = d->reg.freq;
    dm.u.dmPosition.x = d->reg.x;
    dm.u.dmPosition.y = d->reg.y;
    rc = resolve_mode(d, &dm, 1, &s, &detach);
    if (rc != DISP_CHANGE_SUCCESSFUL)
        return rc;
    return apply_setting(i, &s, detach);
}

static void shift_registry(int32_t dx, int32_t dy)
{
    int i;
    for (i = 0; i < NUM_DISPLAYS; i++) {
        displays[i].reg.x += dx;
        displays[i].reg.y += dy;
    }
}

/* Makes display i the primary; the layout shifts so that it sits at (0,0). */
static int set_primary(int i, int update_registry)
{
    int32_t dx, dy;
    if (!displays[i].attached)
        return DISP_CHANGE_FAILED;
    dx = -displays[i].cur.x;
    dy = -displays[i].cur.y;
    primary = i;
    if (update_registry)
        shift_registry(dx, dy);
    normalise_layout();
    return DISP_CHANGE_SUCCESSFUL;
}

/* ChangeDisplaySettingsEx(NULL, NULL, ...): every display takes its registry settings. */
static int reset_all(void)
{
    int i, rc = DISP_CHANGE_SUCCESSFUL;
    for (i = 0; i < NUM_DISPLAYS; i++) {
        int r = apply_registry(i);
        if (r != DISP_CHANGE_SUCCESSFUL)
            rc = DISP_CHANGE_FAILED;
    }
    if (pending_primary >= 0) {
        if (set_primary(pending_primary, 1) != DISP_CHANGE_SUCCESSFUL)
            rc = DISP_CHANGE_FAILED;
        pending_primary = -1;
    }
    normalise_layout();
    return rc;
}

/* ------------------------------------------------------------------------------------------ */
/* User32: display devices and settings.                                                       */
/* ------------------------------------------------------------------------------------------ */

EXPORT BOOL EnumDisplayDevices(const uint16_t *lpDevice, int32_t iDevNum, DISPLAY_DEVICEW *dd, int32_t dwFlags)
{
    const char *name, *string, *id, *key;
    int32_t flags;
    (void)dwFlags;

    if (!dd || dd->cb < (int32_t)offsetof(DISPLAY_DEVICEW, DeviceID))
        return FALSE;
    enter();
    if (lpDevice == NULL || lpDevice[0] == 0) {
        if (iDevNum >= 0 && iDevNum < NUM_DISPLAYS) {
            const DISPLAY *d = &displays[iDevNum];
            name = d->name;
            string = ADAPTER_STRING;
            id = ADAPTER_ID;
            key = d->key;
            flags = (d->attached ? DISPLAY_DEVICE_ATTACHED_TO_DESKTOP : 0) |
                    (iDevNum == primary ? DISPLAY_DEVICE_PRIMARY_DEVICE : 0) |
                    (iDevNum == 0 ? DISPLAY_DEVICE_VGA_COMPATIBLE : 0);
        } else if (iDevNum == NUM_DISPLAYS) {
            name = MIRROR_NAME;
            string = MIRROR_STRING;
            id = MIRROR_ID;
            key = MIRROR_KEY;
            flags = DISPLAY_DEVICE_MIRRORING_DRIVER;
        } else {
            leave();
            return FALSE;
        }
    } else {
        int i = find_display_w(lpDevice);
        if (i < 0 || iDevNum != 0) {
            leave();
            return FALSE;
        }
        name = displays[i].monitor_name;
        string = displays[i].monitor_string;
        id = displays[i].monitor_id;
        key = displays[i].monitor_key;
        flags = displays[i].attached ? (DISPLAY_DEVICE_ACTIVE | DISPLAY_DEVICE_ATTACHED) : DISPLAY_DEVICE_ATTACHED;
    }
    put_w(dd->DeviceName, 32, name);
    put_w(dd->DeviceString, 128, string);
    dd->StateFlags = flags;
    if (dd->cb >= (int32_t)sizeof(DISPLAY_DEVICEW)) {
        put_w(dd->DeviceID, 128, id);
        put_w(dd->DeviceKey, 128, key);
    }
    leave();
    return TRUE;
}

static BOOL enum_settings(const char *lpszDeviceName, int32_t iModeNum, DEVMODEA *dm, int32_t dwFlags)
{
    int i;
    const DISPLAY *d;
    BOOL ok = FALSE;

    if (!dm)
        return FALSE;
    enter();
    i = lpszDeviceName ? find_display_a(lpszDeviceName) : primary;
    if (i < 0) {
        leave();
        return FALSE;
    }
    d = &displays[i];
    if (iModeNum == ENUM_CURRENT_SETTINGS) {
        if (d->attached) {
            fill_devmode(dm, d, d->cur.w, d->cur.h, d->cur.bpp, d->cur.freq, 1, d->cur.x, d->cur.y);
            ok = TRUE;
        }
    } else if (iModeNum == ENUM_REGISTRY_SETTINGS) {
        fill_devmode(dm, d, d->reg.w, d->reg.h, d->reg.bpp, d->reg.freq, 1, d->reg.x, d->reg.y);
        ok = TRUE;
    } else if (iModeNum >= 0) {
        int raw = (dwFlags & EDS_RAWMODE) ? 1 : 0;
        if (iModeNum < mode_count[d->tv][raw]) {
            const MODE *m = &mode_list[d->tv][raw][iModeNum];
            fill_devmode(dm, d, m->w, m->h, m->bpp, m->freq, 0, 0, 0);
            ok = TRUE;
        }
    }
    leave();
    return ok;
}

EXPORT BOOL EnumDisplaySettingsEx(const char *lpszDeviceName, int32_t iModeNum, DEVMODEA *dm, int32_t dwFlags)
{
    return enum_settings(lpszDeviceName, iModeNum, dm, dwFlags);
}

EXPORT BOOL EnumDisplaySettings(const char *lpszDeviceName, int32_t iModeNum, DEVMODEA *dm)
{
    return enum_settings(lpszDeviceName, iModeNum, dm, 0);
}

static int32_t change_settings(const char *lpszDeviceName, const DEVMODEA *dm, intptr_t hwnd,
                               int32_t dwflags, int32_t lParam)
{
    uint32_t f = (uint32_t)dwflags;
    int i, rc, detach = 0;
    SETTING s;
    (void)hwnd;
    (void)lParam;

    if (f & ~(uint32_t)CDS_KNOWN)
        return DISP_CHANGE_BADFLAGS;
    if ((f & CDS_NORESET) && !(f & CDS_UPDATEREGISTRY))
        return DISP_CHANGE_BADFLAGS;

    enter();
    if (lpszDeviceName == NULL && dm == NULL) {
        /* The reset call: apply every display's registry settings. */
        rc = (f & CDS_TEST) ? DISP_CHANGE_SUCCESSFUL : reset_all();
        leave();
        return rc;
    }
    if (lpszDeviceName == NULL) {
        i = primary;
    } else {
        i = find_display_a(lpszDeviceName);
        if (i < 0) {
            rc = strcasecmp(lpszDeviceName, MIRROR_NAME) == 0 ? DISP_CHANGE_FAILED : DISP_CHANGE_BADPARAM;
            leave();
            return rc;
        }
    }
    if (dm == NULL) {
        /* No mode: this display takes its registry settings. */
        rc = DISP_CHANGE_SUCCESSFUL;
        if (!(f & CDS_TEST)) {
            rc = apply_registry(i);
            normalise_layout();
        }
        leave();
        return rc;
    }
    if (dm->dmSize < (int16_t)offsetof(DEVMODEA, dmICMMethod)) {
        leave();
        return DISP_CHANGE_BADPARAM;
    }

    rc = resolve_mode(&displays[i], dm, (f & CDS_ENABLE_UNSAFE_MODES) != 0, &s, &detach);
    if (rc != DISP_CHANGE_SUCCESSFUL) {
        leave();
        return rc;
    }
    if (f & CDS_TEST) {
        rc = DISP_CHANGE_SUCCESSFUL;
        if (detach && i == primary)
            rc = DISP_CHANGE_FAILED;
        if ((f & CDS_SET_PRIMARY) && detach)
            rc = DISP_CHANGE_FAILED;
        leave();
        return rc;
    }
    if (f & CDS_UPDATEREGISTRY) {
        DISPLAY *d = &displays[i];
        d->reg = s;
        if (detach) {
            d->reg.w = 0;
            d->reg.h = 0;
        }
        if (f & CDS_NORESET) {
            d->pending = 1;
            if (f & CDS_SET_PRIMARY)
                pending_primary = i;
            leave();
            return DISP_CHANGE_SUCCESSFUL;
        }
        d->pending = 0;
    }
    rc = apply_setting(i, &s, detach);
    if (rc == DISP_CHANGE_SUCCESSFUL && (f & CDS_SET_PRIMARY))
        rc = set_primary(i, (f & CDS_UPDATEREGISTRY) != 0);
    normalise_layout();
    leave();
    return rc;
}

/* What WM_DISPLAYCHANGE reports a change of: which displays are attached, their settings and
 * the primary. */
typedef struct {
    int attached[NUM_DISPLAYS];
    SETTING cur[NUM_DISPLAYS];
    int primary;
} LAYOUT;

static void take_layout(LAYOUT *l)
{
    int i;
    memset(l, 0, sizeof(*l));
    enter();
    for (i = 0; i < NUM_DISPLAYS; i++) {
        l->attached[i] = displays[i].attached;
        if (displays[i].attached)
            l->cur[i] = displays[i].cur;
    }
    l->primary = primary;
    leave();
}

/*
 * Windows sends WM_DISPLAYCHANGE to the top-level windows once a display change is applied, and
 * waits for them before ChangeDisplaySettingsEx returns: wParam is the primary display's depth,
 * lParam its width (low word) and height (high word). Here the window is the one registered with
 * WTSRegisterSessionNotification, a Mono Windows Forms window; Win32Stub.WindowMessages.Send (in
 * stubs/Win32/WindowMessages.cs, compiled into the library) hands the message to its thread and
 * waits, and is reached through the embedding API of the running Mono.
 */
static void send_display_change(const LAYOUT *l)
{
    void *(*get_root_domain)(void) = (void *(*)(void))dlsym(RTLD_DEFAULT, "mono_get_root_domain");
    void *(*thread_attach)(void *) = (void *(*)(void *))dlsym(RTLD_DEFAULT, "mono_thread_attach");
    void *(*image_loaded)(const char *) = (void *(*)(const char *))dlsym(RTLD_DEFAULT, "mono_image_loaded");
    void *(*class_from_name)(void *, const char *, const char *) =
        (void *(*)(void *, const char *, const char *))dlsym(RTLD_DEFAULT, "mono_class_from_name");
    void *(*method_from_name)(void *, const char *, int) =
        (void *(*)(void *, const char *, int))dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    void *(*runtime_invoke)(void *, void *, void **, void **) =
        (void *(*)(void *, void *, void **, void **))dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    const SETTING *p = &l->cur[l->primary];
    int32_t message = 0x007E; /* WM_DISPLAYCHANGE */
    intptr_t window, wparam = p->bpp, lparam = (intptr_t)((p->h << 16) | (p->w & 0xFFFF));
    void *image, *klass, *method, *args[4], *exception = NULL;

    enter();
    window = session_window;
    leave();
    if (!window || !get_root_domain || !thread_attach || !image_loaded || !class_from_name ||
        !method_from_name || !runtime_invoke || !get_root_domain())
        return;
    thread_attach(get_root_domain());
    image = image_loaded("Matrox.PowerDesk");
    klass = image ? class_from_name(image, "Win32Stub", "WindowMessages") : NULL;
    method = klass ? method_from_name(klass, "Send", 4) : NULL;
    if (!method)
        return;
    args[0] = &window;
    args[1] = &message;
    args[2] = &wparam;
    args[3] = &lparam;
    runtime_invoke(method, NULL, args, &exception);
}

EXPORT int32_t ChangeDisplaySettingsEx(const char *lpszDeviceName, const DEVMODEA *dm, intptr_t hwnd,
                                       int32_t dwflags, int32_t lParam)
{
    LAYOUT before, after;
    int32_t rc;

    take_layout(&before);
    rc = change_settings(lpszDeviceName, dm, hwnd, dwflags, lParam);
    take_layout(&after);
    if (memcmp(&before, &after, sizeof(before)) != 0)
        send_display_change(&after);
    return rc;
}

EXPORT intptr_t MonitorFromRect(const RECT *r, int32_t dwFlags)
{
    int i, best = -1;
    int64_t best_area = 0, best_d = -1;
    intptr_t h = 0;

    if (!r)
        return 0;
    enter();
    for (i = 0; i < NUM_DISPLAYS; i++) {
        RECT a;
        int64_t w, hh;
        if (!displays[i].attached)
            continue;
        a = area_of(&displays[i]);
        w = (int64_t)(r->right < a.right ? r->right : a.right) - (r->left > a.left ? r->left : a.left);
        hh = (int64_t)(r->bottom < a.bottom ? r->bottom : a.bottom) - (r->top > a.top ? r->top : a.top);
        if (w > 0 && hh > 0 && w * hh > best_area) {
            best_area = w * hh;
            best = i;
        }
    }
    if (best < 0) {
        if (dwFlags == MONITOR_DEFAULTTOPRIMARY) {
            best = primary;
        } else if (dwFlags == MONITOR_DEFAULTTONEAREST) {
            for (i = 0; i < NUM_DISPLAYS; i++) {
                RECT a;
                int64_t dx = 0, dy = 0, dd;
                if (!displays[i].attached)
                    continue;
                a = area_of(&displays[i]);
                if (r->right <= a.left) dx = a.left - r->right + 1;
                else if (r->left >= a.right) dx = r->left - a.right + 1;
                if (r->bottom <= a.top) dy = a.top - r->bottom + 1;
                else if (r->top >= a.bottom) dy = r->top - a.bottom + 1;
                dd = dx * dx + dy * dy;
                if (best_d < 0 || dd < best_d) {
                    best_d = dd;
                    best = i;
                }
            }
        }
    }
    if (best >= 0)
        h = MONITOR_HANDLE_BASE + best;
    leave();
    return h;
}

EXPORT BOOL GetMonitorInfo(intptr_t hMonitor, MONITORINFO *mi)
{
    int i = (int)(hMonitor - MONITOR_HANDLE_BASE);
    if (!mi || mi->cbSize < (int32_t)sizeof(MONITORINFO))
        return FALSE;
    enter();
    if (i < 0 || i >= NUM_DISPLAYS || !displays[i].attached) {
        leave();
        return FALSE;
    }
    mi->rcMonitor = area_of(&displays[i]);
    mi->rcWork = work_area_of(i);
    mi->dwFlags = (i == primary) ? MONITORINFOF_PRIMARY : 0;
    if (mi->cbSize >= (int32_t)sizeof(MONITORINFOEXA))
        put_a(((MONITORINFOEXA *)mi)->szDevice, 32, displays[i].name);
    leave();
    return TRUE;
}

/* ------------------------------------------------------------------------------------------ */
/* User32: cursor, system metrics and parameters.                                              */
/* ------------------------------------------------------------------------------------------ */

EXPORT BOOL GetCursorPos(POINTL *pt)
{
    if (!pt)
        return FALSE;
    enter();
    *pt = cursor;
    leave();
    return TRUE;
}

EXPORT BOOL SetCursorPos(int32_t x, int32_t y)
{
    enter();
    cursor.x = x;
    cursor.y = y;
    clamp_cursor();
    leave();
    return TRUE;
}

static RECT virtual_screen(void)
{
    RECT v = { 0, 0, 0, 0 };
    int i, first = 1;
    for (i = 0; i < NUM_DISPLAYS; i++) {
        RECT a;
        if (!displays[i].attached)
            continue;
        a = area_of(&displays[i]);
        if (first) {
            v = a;
            first = 0;
        } else {
            if (a.left < v.left) v.left = a.left;
            if (a.top < v.top) v.top = a.top;
            if (a.right > v.right) v.right = a.right;
            if (a.bottom > v.bottom) v.bottom = a.bottom;
        }
    }
    return v;
}

EXPORT int32_t GetSystemMetrics(int32_t index)
{
    int32_t v = 0;
    int i, n = 0;
    RECT vs;
    enter();
    vs = virtual_screen();
    switch (index) {
    case 0:  v = displays[primary].cur.w; break;                 /* SM_CXSCREEN */
    case 1:  v = displays[primary].cur.h; break;                 /* SM_CYSCREEN */
    case 16: v = displays[primary].cur.w; break;                 /* SM_CXFULLSCREEN */
    case 17: v = displays[primary].cur.h - TASKBAR_HEIGHT; break; /* SM_CYFULLSCREEN */
    case 19: v = 1; break;                                       /* SM_MOUSEPRESENT */
    case 43: v = 3; break;                                       /* SM_CMOUSEBUTTONS */
    case 76: v = vs.left; break;                                 /* SM_XVIRTUALSCREEN */
    case 77: v = vs.top; break;                                  /* SM_YVIRTUALSCREEN */
    case 78: v = vs.right - vs.left; break;                      /* SM_CXVIRTUALSCREEN */
    case 79: v = vs.bottom - vs.top; break;                      /* SM_CYVIRTUALSCREEN */
    case 80:                                                     /* SM_CMONITORS */
        for (i = 0; i < NUM_DISPLAYS; i++)
            n += displays[i].attached;
        v = n;
        break;
    case 81:                                                     /* SM_SAMEDISPLAYFORMAT */
        v = 1;
        for (i = 0; i < NUM_DISPLAYS; i++)
            if (displays[i].attached && displays[i].cur.bpp != displays[primary].cur.bpp)
                v = 0;
        break;
    default: v = 0; break;
    }
    leave();
    return v;
}

/* All four C# overloads reach this one entry point (the last argument differs in meaning). */
EXPORT BOOL SystemParametersInfo(uint32_t action, uint32_t param, void *pv, uint32_t winini)
{
    (void)param;
    (void)winini;
    if (action == 0x0030 /* SPI_GETWORKAREA */) {
        if (!pv)
            return FALSE;
        enter();
        *(RECT *)pv = work_area_of(primary);
        leave();
    }
    return TRUE;
}

EXPORT int32_t GetLastError(void)
{
    return errno;
}

EXPORT BOOL RegisterHotKey(intptr_t hWnd, int32_t id, uint32_t mods, uint32_t vk)
{
    (void)hWnd; (void)id; (void)mods; (void)vk;
    set_error(ERROR_SUCCESS);
    return TRUE;
}

EXPORT BOOL UnregisterHotKey(intptr_t hWnd, int32_t id)
{
    (void)hWnd; (void)id;
    set_error(ERROR_SUCCESS);
    return TRUE;
}

EXPORT BOOL MessageBeep(int32_t type)
{
    (void)type;
    return TRUE;
}

/* ------------------------------------------------------------------------------------------ */
/* User32: windows.                                                                            */
/* ------------------------------------------------------------------------------------------ */

#define OWNER_SELF  0   /* the calling process */
#define OWNER_OTHER 1   /* another process (pid 1) */

typedef struct {
    intptr_t hwnd;
    intptr_t parent;        /* 0 for a top-level window */
    const char *cls;
    RECT rect;
    int owner;
} WINDOW;

static const WINDOW windows[] = {
    /* taskbar of another process, along the top of the primary display */
    { 0x00020008, 0, "Shell_TrayWnd", { 0, 0, 1280, 30 }, OWNER_OTHER },
    /* main window on DISPLAY1 with two children: a view and an (excluded) button class */
    { 0x00020010, 0, "SimAppMainWindow", { 100, 100, 900, 700 }, OWNER_SELF },
    { 0x00020012, 0x00020010, "SimAppView", { 110, 140, 890, 620 }, OWNER_SELF },
    { 0x00020014, 0x00020010, "Button", { 780, 640, 880, 680 }, OWNER_SELF },
    /* tool window on DISPLAY2 */
    { 0x00020020, 0, "SimAppToolWindow", { 1400, 200, 1900, 600 }, OWNER_SELF },
    /* a tooltip (excluded class) on DISPLAY2 */
    { 0x00020030, 0, "tooltips_class32", { 1500, 620, 1620, 640 }, OWNER_SELF },
    /* a hidden window with an empty rectangle */
    { 0x00020040, 0, "SimAppHidden", { 0, 0, 0, 0 }, OWNER_SELF },
};
#define NUM_WINDOWS ((int)(sizeof(windows) / sizeof(windows[0])))

typedef int32_t (*ENUMPROC)(intptr_t hwnd, intptr_t lParam);

static const WINDOW *find_window(intptr_t hwnd)
{
    int i;
    for (i = 0; i < NUM_WINDOWS; i++)
        if (windows[i].hwnd == hwnd)
            return &windows[i];
    return NULL;
}

static int32_t enum_top(ENUMPROC proc, intptr_t lParam)
{
    int i;
    if (!proc)
        return FALSE;
    for (i = 0; i < NUM_WINDOWS; i++)
        if (windows[i].parent == 0 && !proc(windows[i].hwnd, lParam))
            break;
    return TRUE;
}

EXPORT int32_t EnumWindows(ENUMPROC proc, intptr_t lParam)
{
    return enum_top(proc, lParam);
}

/* Calls proc for every descendant (children, then their children), as Windows does. */
static int enum_children(intptr_t parent, ENUMPROC proc, intptr_t lParam)
{
    int i;
    for (i = 0; i < NUM_WINDOWS; i++) {
        if (windows[i].parent != parent)
            continue;
        if (!proc(windows[i].hwnd, lParam))
            return 0;
        if (!enum_children(windows[i].hwnd, proc, lParam))
            return 0;
    }
    return 1;
}

EXPORT int32_t EnumChildWindows(intptr_t hWndParent, ENUMPROC proc, intptr_t lParam)
{
    if (!proc)
        return FALSE;
    if (hWndParent == 0)
        return enum_top(proc, lParam);
    enum_children(hWndParent, proc, lParam);
    return TRUE;
}

EXPORT int32_t GetClassName(intptr_t hWnd, char *buf, int32_t nMaxCount)
{
    const WINDOW *w = find_window(hWnd);
    if (!w || !buf || nMaxCount <= 0)
        return 0;
    put_a(buf, (size_t)nMaxCount, w->cls);
    return (int32_t)strlen(buf);
}

EXPORT BOOL GetWindowRect(intptr_t hWnd, RECT *r)
{
    const WINDOW *w = find_window(hWnd);
    if (!r)
        return FALSE;
    if (hWnd == DESKTOP_WINDOW) {
        enter();
        *r = area_of(&displays[primary]);
        leave();
        return TRUE;
    }
    if (!w)
        return FALSE;
    *r = w->rect;
    return TRUE;
}

/*
 * Windows of the table report their owner; any other non-null handle is a window that this
 * process created itself (the only windows it can see), so it reports the calling process.
 */
EXPORT int32_t GetWindowThreadProcessId(intptr_t hWnd, int32_t *processId)
{
    const WINDOW *w = find_window(hWnd);
    int32_t pid;
    if (hWnd == 0)
        return 0;
    pid = (w && w->owner == OWNER_OTHER) ? 1 : (int32_t)getpid();
    if (processId)
        *processId = pid;
    return pid;     /* the thread id: one thread per simulated owner */
}

EXPORT intptr_t GetDesktopWindow(void)
{
    return DESKTOP_WINDOW;
}

EXPORT int32_t GetWindowLong(intptr_t hWnd, int32_t index)
{
    (void)hWnd; (void)index;
    return 0;
}

EXPORT int32_t SetWindowLong(intptr_t hWnd, int32_t index, int32_t value)
{
    (void)hWnd; (void)index; (void)value;
    return 0;
}

EXPORT BOOL RedrawWindow(intptr_t hWnd, const RECT *update, intptr_t rgn, int32_t flags)
{
    (void)hWnd; (void)update; (void)rgn; (void)flags;
    return TRUE;
}

EXPORT BOOL SetForegroundWindow(intptr_t hWnd)
{
    return hWnd != 0;
}

/* ------------------------------------------------------------------------------------------ */
/* User32/Gdi32: device contexts and drawing (no pixels).                                      */
/* ------------------------------------------------------------------------------------------ */

#define SCREEN_DC ((intptr_t)0x0D000001)
static intptr_t next_gdi_object = 0x0B000010;

EXPORT intptr_t GetDC(intptr_t hWnd)
{
    return hWnd == 0 ? SCREEN_DC : (intptr_t)0x0D000000 + ((hWnd & 0xFFFF) << 4) + 2;
}

EXPORT int32_t ReleaseDC(intptr_t hWnd, intptr_t hdc)
{
    (void)hWnd;
    return hdc != 0;
}

EXPORT BOOL BitBlt(intptr_t dst, int32_t x, int32_t y, int32_t w, int32_t h, intptr_t src,
                   int32_t sx, int32_t sy, int32_t rop)
{
    (void)x; (void)y; (void)w; (void)h; (void)src; (void)sx; (void)sy; (void)rop;
    return dst != 0;
}

EXPORT BOOL PatBlt(intptr_t hdc, int32_t x, int32_t y, int32_t w, int32_t h, int32_t rop)
{
    (void)x; (void)y; (void)w; (void)h; (void)rop;
    return hdc != 0;
}

static intptr_t new_gdi_object(void)
{
    intptr_t h;
    enter();
    h = next_gdi_object++;
    leave();
    return h;
}

EXPORT intptr_t CreateSolidBrush(int32_t color)
{
    (void)color;
    return new_gdi_object();
}

EXPORT intptr_t CreatePatternBrush(intptr_t bitmap)
{
    return bitmap ? new_gdi_object() : 0;
}

EXPORT BOOL DeleteObject(intptr_t obj)
{
    return obj != 0;
}

EXPORT intptr_t SelectObject(intptr_t hdc, intptr_t obj)
{
    (void)obj;
    return hdc ? (intptr_t)0x0B000001 : 0;
}

EXPORT int32_t SaveDC(intptr_t hdc)
{
    return hdc ? 1 : 0;
}

EXPORT BOOL RestoreDC(intptr_t hdc, int32_t state)
{
    (void)state;
    return hdc != 0;
}

/* Text of 8x16 cells; DT_CALCRECT (0x400) sizes the rectangle. Returns the text height. */
EXPORT int32_t DrawText(intptr_t hdc, const char *text, int32_t len, RECT *r, int32_t format)
{
    int32_t n;
    if (!hdc || !text)
        return 0;
    n = len < 0 ? (int32_t)strlen(text) : len;
    if (r && (format & 0x400)) {
        r->right = r->left + 8 * n;
        r->bottom = r->top + 16;
    }
    return 16;
}

/* ------------------------------------------------------------------------------------------ */
/* Wtsapi32: session notifications.                                                            */
/* ------------------------------------------------------------------------------------------ */

EXPORT BOOL WTSRegisterSessionNotification(intptr_t hWnd, int32_t flags)
{
    (void)flags;
    if (hWnd == 0)
        return FALSE;
    enter();
    session_window = hWnd;
    leave();
    return TRUE;
}

EXPORT BOOL WTSUnRegisterSessionNotification(intptr_t hWnd)
{
    enter();
    if (session_window == hWnd)
        session_window = 0;
    leave();
    return TRUE;
}

/* ------------------------------------------------------------------------------------------ */
/* Kernel32 and Advapi32: timing, process token, privileges, shutdown, files.                  */
/* ------------------------------------------------------------------------------------------ */

EXPORT BOOL QueryPerformanceFrequency(int64_t *freq)
{
    if (!freq)
        return FALSE;
    *freq = 10000000;               /* 10 MHz: 100 ns ticks */
    return TRUE;
}

EXPORT BOOL QueryPerformanceCounter(int64_t *count)
{
    struct timespec ts;
    if (!count)
        return FALSE;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    *count = (int64_t)ts.tv_sec * 10000000 + ts.tv_nsec / 100;
    return TRUE;
}

EXPORT intptr_t GetCurrentProcess(void)
{
    return CURRENT_PROCESS_PSEUDO_HANDLE;
}

EXPORT BOOL OpenProcessToken(intptr_t process, int32_t desiredAccess, intptr_t *token)
{
    int i;
    (void)process;
    if (!token) {
        set_error(ERROR_INVALID_PARAMETER);
        return FALSE;
    }
    enter();
    for (i = 0; i < MAX_TOKENS; i++)
        if (token_access[i] == 0) {
            token_access[i] = (int32_t)(0x80000000u | (uint32_t)desiredAccess);
            *token = TOKEN_HANDLE_BASE + i;
            leave();
            set_error(ERROR_SUCCESS);
            return TRUE;
        }
    leave();
    set_error(ERROR_GEN_FAILURE);
    return FALSE;
}

EXPORT BOOL LookupPrivilegeValue(const char *systemName, const char *name, LUID *luid)
{
    if (!name || !luid) {
        set_error(ERROR_INVALID_PARAMETER);
        return FALSE;
    }
    if (systemName && systemName[0]) {
        set_error(RPC_S_SERVER_UNAVAILABLE);     /* only the local machine exists here */
        return FALSE;
    }
    if (strcasecmp(name, "SeShutdownPrivilege") == 0) {
        luid->LowPart = SE_SHUTDOWN_PRIVILEGE;
        luid->HighPart = 0;
        set_error(ERROR_SUCCESS);
        return TRUE;
    }
    luid->LowPart = 0;
    luid->HighPart = 0;
    set_error(ERROR_NO_SUCH_PRIVILEGE);
    return FALSE;
}

static int token_index(intptr_t token)
{
    intptr_t i = token - TOKEN_HANDLE_BASE;
    if (i < 0 || i >= MAX_TOKENS || token_access[i] == 0)
        return -1;
    return (int)i;
}

/*
 * The token holds only the shutdown privilege. Tokens opened for this process share its state.
 * The C# TOKEN_PRIVILEGES holds one entry, so at most one entry is read.
 */
EXPORT BOOL AdjustTokenPrivileges(intptr_t token, int32_t disableAll, const TOKEN_PRIVILEGES *newState,
                                  int32_t bufferLength, void *previousState, int32_t *returnLength)
{
    int t;
    int32_t err = ERROR_SUCCESS;
    (void)bufferLength;
    (void)previousState;
    enter();
    t = token_index(token);
    if (t < 0) {
        leave();
        set_error(ERROR_INVALID_HANDLE);
        return FALSE;
    }
    if (!(token_access[t] & TOKEN_ADJUST_PRIVILEGES)) {
        leave();
        set_error(ERROR_ACCESS_DENIED);
        return FALSE;
    }
    if (disableAll) {
        shutdown_privilege_enabled = 0;
    } else {
        if (!newState) {
            leave();
            set_error(ERROR_INVALID_PARAMETER);
            return FALSE;
        }
        if (newState->PrivilegeCount >= 1) {
            const LUID_AND_ATTRIBUTES *p = &newState->Privileges[0];
            if (p->Luid.LowPart == SE_SHUTDOWN_PRIVILEGE && p->Luid.HighPart == 0)
                shutdown_privilege_enabled = (p->Attributes & SE_PRIVILEGE_ENABLED) &&
                                             !(p->Attributes & SE_PRIVILEGE_REMOVED);
            else
                err = ERROR_NOT_ALL_ASSIGNED;
        }
    }
    if (returnLength)
        *returnLength = 0;
    leave();
    set_error(err);
    return TRUE;
}

/*
 * Records the request and never shuts anything down. Shutdown, reboot and power-off need the
 * shutdown privilege enabled on the process token; a plain log-off (0) does not, as on Windows.
 */
EXPORT BOOL ExitWindowsEx(int32_t flags, int32_t reason)
{
    int granted;
    (void)reason;
    enter();
    granted = (flags & (EWX_SHUTDOWN | EWX_REBOOT | EWX_POWEROFF | EWX_RESTARTAPPS)) == 0 ||
              shutdown_privilege_enabled;
    exit_count++;
    exit_last_flags = flags;
    exit_last_granted = granted;
    leave();
    set_error(granted ? ERROR_SUCCESS : ERROR_PRIVILEGE_NOT_HELD);
    return granted ? TRUE : FALSE;
}

EXPORT BOOL InitializeSecurityDescriptor(void *pSD, int32_t revision)
{
    SECURITY_DESCRIPTOR *sd = pSD;
    if (!sd) {
        set_error(ERROR_INVALID_PARAMETER);
        return FALSE;
    }
    if (revision != SECURITY_DESCRIPTOR_REVISION) {
        set_error(ERROR_UNKNOWN_REVISION);
        return FALSE;
    }
    memset(sd, 0, sizeof(*sd));
    sd->Revision = SECURITY_DESCRIPTOR_REVISION;
    set_error(ERROR_SUCCESS);
    return TRUE;
}

EXPORT BOOL SetSecurityDescriptorDacl(void *pSD, BOOL daclPresent, void *pDacl, BOOL daclDefaulted)
{
    SECURITY_DESCRIPTOR *sd = pSD;
    if (!sd) {
        set_error(ERROR_INVALID_PARAMETER);
        return FALSE;
    }
    if (sd->Revision != SECURITY_DESCRIPTOR_REVISION) {
        set_error(ERROR_UNKNOWN_REVISION);
        return FALSE;
    }
    sd->Control &= (uint16_t)~(SE_DACL_PRESENT | SE_DACL_DEFAULTED);
    if (daclPresent) {
        sd->Control |= SE_DACL_PRESENT;
        if (daclDefaulted)
            sd->Control |= SE_DACL_DEFAULTED;
        sd->Dacl = pDacl;
    } else {
        sd->Dacl = NULL;
    }
    set_error(ERROR_SUCCESS);
    return TRUE;
}

static int32_t map_errno(int e, const char *path)
{
    switch (e) {
    case EEXIST: return ERROR_FILE_EXISTS;
    case EACCES: case EPERM: case EROFS: case EISDIR: return ERROR_ACCESS_DENIED;
    case ENOTDIR: return ERROR_PATH_NOT_FOUND;
    case ENOENT: {
        /* A missing folder is a missing path; a missing file in an existing folder is not. */
        char dir[4096];
        const char *slash = strrchr(path, '/');
        struct stat st;
        size_t n;
        if (!slash)
            return ERROR_FILE_NOT_FOUND;
        n = (size_t)(slash - path);
        if (n == 0)
            return ERROR_FILE_NOT_FOUND;
        if (n >= sizeof(dir))
            return ERROR_PATH_NOT_FOUND;
        memcpy(dir, path, n);
        dir[n] = 0;
        return (stat(dir, &st) == 0 && S_ISDIR(st.st_mode)) ? ERROR_FILE_NOT_FOUND : ERROR_PATH_NOT_FOUND;
    }
    default: return ERROR_GEN_FAILURE;
    }
}

/* Windows accepts both separators; this file system only '/'. */
static char *to_local_path(const char *name)
{
    char *p = strdup(name), *c;
    if (!p)
        return NULL;
    for (c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    return p;
}

/*
 * Really creates or opens the file. A security descriptor whose DACL is present and null lets
 * everybody write: a file created by this call then gets mode 0666 whatever the umask. Returns a
 * handle for CloseHandle, or INVALID_HANDLE_VALUE with the Windows error code.
 */
EXPORT intptr_t CreateFile(const char *fileName, int32_t desiredAccess, int32_t shareMode,
                           const SECURITY_ATTRIBUTES *sa, int32_t creationDisposition,
                           int32_t flagsAndAttributes, intptr_t templateFile)
{
    uint32_t access = (uint32_t)desiredAccess;
    int rd, wr, accmode, fd = -1, created = 0, existed = 0;
    int world_writable = 0;
    char *path;
    (void)shareMode;
    (void)flagsAndAttributes;
    (void)templateFile;

    if (!fileName || !fileName[0]) {
        set_error(ERROR_PATH_NOT_FOUND);
        return INVALID_HANDLE_VALUE;
    }
    rd = (access & (GENERIC_READ | GENERIC_ALL | FILE_READ_DATA)) != 0;
    wr = (access & (GENERIC_WRITE | GENERIC_ALL | FILE_WRITE_DATA | FILE_APPEND_DATA)) != 0;
    accmode = (rd && wr) ? O_RDWR : (wr ? O_WRONLY : O_RDONLY);

    if (sa && sa->lpSecurityDescriptor) {
        const SECURITY_DESCRIPTOR *sd = sa->lpSecurityDescriptor;
        if ((sd->Control & SE_DACL_PRESENT) && sd->Dacl == NULL)
            world_writable = 1;
    }

    path = to_local_path(fileName);
    if (!path) {
        set_error(ERROR_GEN_FAILURE);
        return INVALID_HANDLE_VALUE;
    }
    switch (creationDisposition) {
    case CREATE_NEW:
        fd = open(path, accmode | O_CREAT | O_EXCL | O_CLOEXEC, 0666);
        created = fd >= 0;
        break;
    case CREATE_ALWAYS:
    case OPEN_ALWAYS:
        fd = open(path, accmode | O_CREAT | O_EXCL | O_CLOEXEC, 0666);
        if (fd >= 0) {
            created = 1;
        } else if (errno == EEXIST) {
            existed = 1;
            fd = open(path, accmode | O_CLOEXEC | (creationDisposition == CREATE_ALWAYS ? O_TRUNC : 0));
        }
        break;
    case OPEN_EXISTING:
        fd = open(path, accmode | O_CLOEXEC);
        break;
    case TRUNCATE_EXISTING:
        if (!wr) {
            free(path);
            set_error(ERROR_INVALID_PARAMETER);
            return INVALID_HANDLE_VALUE;
        }
        fd = open(path, accmode | O_TRUNC | O_CLOEXEC);
        break;
    default:
        free(path);
        set_error(ERROR_INVALID_PARAMETER);
        return INVALID_HANDLE_VALUE;
    }
    if (fd < 0) {
        int32_t err = map_errno(errno, path);
        free(path);
        set_error(err);
        return INVALID_HANDLE_VALUE;
    }
    free(path);
    if (created && world_writable)
        fchmod(fd, 0666);
    set_error(existed ? ERROR_ALREADY_EXISTS : ERROR_SUCCESS);
    return FILE_HANDLE_BASE + fd;
}

EXPORT BOOL CloseHandle(intptr_t handle)
{
    if (handle == CURRENT_PROCESS_PSEUDO_HANDLE) {
        set_error(ERROR_SUCCESS);
        return TRUE;
    }
    if (handle >= TOKEN_HANDLE_BASE && handle < TOKEN_HANDLE_BASE + MAX_TOKENS) {
        int t;
        enter();
        t = token_index(handle);
        if (t >= 0)
            token_access[t] = 0;
        leave();
        set_error(t >= 0 ? ERROR_SUCCESS : ERROR_INVALID_HANDLE);
        return t >= 0;
    }
    if (handle >= FILE_HANDLE_BASE && handle < TOKEN_HANDLE_BASE) {
        if (close((int)(handle - FILE_HANDLE_BASE)) == 0) {
            set_error(ERROR_SUCCESS);
            return TRUE;
        }
    }
    set_error(ERROR_INVALID_HANDLE);
    return FALSE;
}

/* ------------------------------------------------------------------------------------------ */
/* HTML Help (the help viewer is a host program, not rebuilt).                                 */
/* ------------------------------------------------------------------------------------------ */

/*
 * HH_DISPLAY_TOPIC: the file may carry "::/topic" and ">window" parts. Returns a window handle
 * when the file exists (and records file and topic), 0 otherwise. Other commands return 0.
 */
EXPORT intptr_t HtmlHelp(intptr_t hwndCaller, const char *file, int32_t command, const char *data)
{
    char name[1024], topic[1024];
    char *sep, *path;
    struct stat st;
    int exists;
    (void)hwndCaller;

    if (command != HH_DISPLAY_TOPIC || !file || !file[0])
        return 0;
    put_a(name, sizeof(name), file);
    topic[0] = 0;
    if ((sep = strchr(name, '>')) != NULL)
        *sep = 0;
    if ((sep = strstr(name, "::")) != NULL) {
        put_a(topic, sizeof(topic), sep + 2);
        *sep = 0;
    }
    if (data && data[0])
        put_a(topic, sizeof(topic), data);
    path = to_local_path(name);
    exists = path && stat(path, &st) == 0 && S_ISREG(st.st_mode);
    free(path);
    if (!exists)
        return 0;
    enter();
    help_count++;
    put_a(help_file, sizeof(help_file), name);
    put_a(help_topic, sizeof(help_topic), topic);
    leave();
    return HELP_WINDOW;
}

/* ------------------------------------------------------------------------------------------ */
/* Test-only exports.                                                                          */
/* ------------------------------------------------------------------------------------------ */

/* Puts the machine back to its start state (displays, cursor, token, records). */
EXPORT void StubReset(void)
{
    pthread_mutex_lock(&lock);
    reset_machine();
    pthread_mutex_unlock(&lock);
}

/* Number of ExitWindowsEx calls; flags of the last one (-1 if none) and whether it was granted. */
EXPORT int32_t StubGetExitWindowsRequest(int32_t *flags, int32_t *granted)
{
    int32_t n;
    enter();
    n = exit_count;
    if (flags) *flags = exit_last_flags;
    if (granted) *granted = exit_last_granted;
    leave();
    return n;
}

/* The window handle registered with WTSRegisterSessionNotification, or 0. */
EXPORT intptr_t StubGetSessionNotificationWindow(void)
{
    intptr_t h;
    enter();
    h = session_window;
    leave();
    return h;
}

/* Number of topics shown by HtmlHelp; copies the last file and topic into the buffers. */
EXPORT int32_t StubGetLastHtmlHelp(char *file, int32_t fileCapacity, char *topic, int32_t topicCapacity)
{
    int32_t n;
    enter();
    n = help_count;
    if (file && fileCapacity > 0) put_a(file, (size_t)fileCapacity, help_file);
    if (topic && topicCapacity > 0) put_a(topic, (size_t)topicCapacity, help_topic);
    leave();
    return n;
}
