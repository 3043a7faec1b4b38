/*
 * Stand-in for CellularCtrl.dll and the USB 4G/5G module behind it (USB\VID_1546&PID_1146).
 * Neither the native DLL nor the module is in this repository. This file exports the 19 calls
 * that src/CellularCtrl/NativeMethods.cs declares, and keeps the module in memory, starting
 * from the environment variables that README.md lists. The real CellularCtrl.dll replaces it.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#else
#define EXPORT __attribute__((visibility("default")))
#endif

/* CharSet.Unicode strings arrive as UTF-16 code units; wchar_t is 32 bits on Linux. */
typedef uint16_t char16;

/* Constants.SeriError* */
enum {
    SERI_OK = 0x0000,
    SERI_RESPONSE = 0x0001,
    SERI_COMM_HANDLE = 0x0010,
    SERI_SIM_UNLOCKED = 0x0080,
    SERI_SIM_PIN_LOCKED = 0x0100,
    SERI_SIM_PUK_LOCKED = 0x0200,
    SERI_SIM_NOT_INSERTED = 0x0400,
    SERI_SIM_CAN_NOT_USE = 0x0800,
    SERI_APN_NOTREG = 0x1000,
    SERI_NOT_CONNECTED = 0x2000,
    SERI_CONNECTED = 0x4000
};

/* Constants.NetworkType4g, NetworkType3g and AuthTypeChap */
enum { NETWORK_4G = 0, NETWORK_3G = 1, AUTH_CHAP = 2 };

enum { PIN_TRIES = 3, PUK_TRIES = 10 };

/* The callers' StringBuilders: 64 characters for operator and APN, Constants.Max_Path for the port. */
enum { TEXT_SIZE = 64, PATH_SIZE = 260 };

/* Handle values start far above the handles that a process really holds. */
#define HANDLE_BASE ((intptr_t)0x40000000)

static const char HARDWARE_ID[] = "USB\\VID_1546&PID_1146";

static struct {
    int started;
    char16 hardware_id[TEXT_SIZE];
    char16 port[PATH_SIZE];      /* empty: no module attached */
    char16 pin[TEXT_SIZE];       /* empty: no SIM inserted */
    char16 puk[TEXT_SIZE];
    int lock_on, pin_given, pin_left, puk_left;
    int signal;
    char16 operator_name[TEXT_SIZE];
    char16 apn[TEXT_SIZE], user[TEXT_SIZE], password[TEXT_SIZE];
    int auth_type, network_type, connected;
    intptr_t open_handle;        /* 0: the port is closed */
    intptr_t opened;             /* how often the port was opened */
    char log_name[PATH_SIZE * 3 + 5];   /* UTF-8; empty: no log */
} m;

/* Copies UTF-8 into UTF-16, cut to size units with the closing NUL. */
static void from_utf8(char16 *out, size_t size, const char *in)
{
    const unsigned char *s = (const unsigned char *)in;
    size_t n = 0;
    while (*s && n + 1 < size) {
        uint32_t c = *s++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) {
            c &= 0x3F >> more;
        }
        while (more-- > 0 && (*s & 0xC0) == 0x80) {
            c = (c << 6) | (*s++ & 0x3F);
        }
        if (c >= 0x10000) {
            if (n + 2 >= size) {
                break;
            }
            c -= 0x10000;
            out[n++] = (char16)(0xD800 | (c >> 10));
            out[n++] = (char16)(0xDC00 | (c & 0x3FF));
        } else {
            out[n++] = (char16)c;
        }
    }
    out[n] = 0;
}

/* Copies UTF-16 into UTF-8, cut to size bytes with the closing NUL. */
static void to_utf8(char *out, size_t size, const char16 *in)
{
    static const unsigned char lead[] = { 0, 0, 0xC0, 0xE0, 0xF0 };
    size_t n = 0;
    for (; *in; in++) {
        uint32_t c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (*++in - 0xDC00);
        }
        int len = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
        if (n + len >= size) {
            break;
        }
        if (len == 1) {
            out[n++] = (char)c;
            continue;
        }
        out[n++] = (char)(lead[len] | (c >> (6 * (len - 1))));
        for (int shift = 6 * (len - 2); shift >= 0; shift -= 6) {
            out[n++] = (char)(0x80 | ((c >> shift) & 0x3F));
        }
    }
    out[n] = 0;
}

static void copy16(char16 *out, size_t size, const char16 *in)
{
    size_t n = 0;
    while (in[n] && n + 1 < size) {
        out[n] = in[n];
        n++;
    }
    out[n] = 0;
}

static int equal16(const char16 *a, const char16 *b)
{
    while (*a && *a == *b) {
        a++;
        b++;
    }
    return *a == *b;
}

static void from_env(char16 *out, size_t size, const char *name)
{
    const char *value = getenv(name);
    from_utf8(out, size, value ? value : "");
}

/* The module as it is found at the first call. */
static void start(void)
{
    if (m.started) {
        return;
    }
    m.started = 1;
    from_utf8(m.hardware_id, TEXT_SIZE, HARDWARE_ID);
    from_env(m.port, PATH_SIZE, "CELLULAR_PORT");
    from_env(m.pin, TEXT_SIZE, "CELLULAR_PIN");
    from_env(m.puk, TEXT_SIZE, "CELLULAR_PUK");
    from_env(m.operator_name, TEXT_SIZE, "CELLULAR_OPERATOR");
    from_env(m.apn, TEXT_SIZE, "CELLULAR_APN");
    const char *lock = getenv("CELLULAR_PIN_LOCK");
    m.lock_on = lock && strcmp(lock, "1") == 0;
    const char *signal = getenv("CELLULAR_SIGNAL");
    m.signal = signal ? atoi(signal) : 99;
    m.pin_left = PIN_TRIES;
    m.puk_left = PUK_TRIES;
    m.auth_type = AUTH_CHAP;
    m.network_type = NETWORK_4G;
}

/* Appends a line naming the call and its outcome to the log, when one is set. */
static int report(const char *call, int outcome)
{
    if (m.log_name[0]) {
        FILE *log = fopen(m.log_name, "a");
        if (log) {
            fprintf(log, "%s: 0x%04X\n", call, (unsigned)outcome);
            fclose(log);
        }
    }
    return outcome;
}

static int is_open(intptr_t handle)
{
    start();
    return handle != 0 && handle == m.open_handle;
}

static int sim_state(void)
{
    if (!m.pin[0]) {
        return SERI_SIM_NOT_INSERTED;
    }
    if (m.puk_left == 0) {
        return SERI_SIM_CAN_NOT_USE;
    }
    if (m.pin_left == 0) {
        return SERI_SIM_PUK_LOCKED;
    }
    if (m.lock_on) {
        return m.pin_given ? SERI_SIM_UNLOCKED : SERI_SIM_PIN_LOCKED;
    }
    return SERI_OK;
}

static int sim_ready(void)
{
    int state = sim_state();
    return state == SERI_OK || state == SERI_SIM_UNLOCKED;
}

/* Right: the PIN counts as given and its tries are full again. Wrong: one try is gone. */
static int check_pin(const char16 *pin)
{
    if (equal16(pin, m.pin)) {
        m.pin_given = 1;
        m.pin_left = PIN_TRIES;
        return 1;
    }
    m.pin_left--;
    return 0;
}

EXPORT int Find4gPort(const char16 *hardwareId, char16 *portName)
{
    start();
    if (!equal16(hardwareId, m.hardware_id) || !m.port[0]) {
        report("Find4gPort", SERI_RESPONSE);
        return 0;
    }
    copy16(portName, PATH_SIZE, m.port);
    report("Find4gPort", SERI_OK);
    return 1;
}

EXPORT int SetLogFileName(const char16 *baseName)
{
    start();
    if (!baseName[0]) {
        m.log_name[0] = 0;
        return 0;
    }
    to_utf8(m.log_name, sizeof m.log_name - 4, baseName);
    strcat(m.log_name, ".log");
    return 1;
}

EXPORT intptr_t ConnectTo4gModule(const char16 *hardwareId)
{
    start();
    if (!equal16(hardwareId, m.hardware_id) || !m.port[0]) {
        report("ConnectTo4gModule", SERI_RESPONSE);
        return -1;
    }
    m.opened++;
    m.open_handle = HANDLE_BASE + 4 * m.opened;
    report("ConnectTo4gModule", SERI_OK);
    return m.open_handle;
}

/* The module starts afresh: a SIM whose lock is on asks for its PIN again. */
EXPORT void Close4gSerial(intptr_t modemHandle)
{
    if (!is_open(modemHandle)) {
        report("Close4gSerial", SERI_COMM_HANDLE);
        return;
    }
    m.open_handle = 0;
    m.pin_given = 0;
    report("Close4gSerial", SERI_OK);
}

EXPORT int CheckReady(intptr_t modemHandle, int *quality, char16 *oparatorName, char16 *apnName)
{
    if (!is_open(modemHandle)) {
        return report("CheckReady", SERI_COMM_HANDLE);
    }
    if (!sim_ready()) {
        return report("CheckReady", sim_state());
    }
    if (!m.apn[0]) {
        return report("CheckReady", SERI_APN_NOTREG);
    }
    *quality = m.signal;
    copy16(oparatorName, TEXT_SIZE, m.operator_name);
    copy16(apnName, TEXT_SIZE, m.apn);
    return report("CheckReady", m.connected ? SERI_CONNECTED : SERI_NOT_CONNECTED);
}

EXPORT void Init4GModule(intptr_t modemHandle)
{
    report("Init4GModule", is_open(modemHandle) ? SERI_OK : SERI_COMM_HANDLE);
}

EXPORT void SaveConfig(intptr_t modemHandle)
{
    report("SaveConfig", is_open(modemHandle) ? SERI_OK : SERI_COMM_HANDLE);
}

EXPORT void SetRAT(intptr_t modemHandle, int netType)
{
    if (!is_open(modemHandle)) {
        report("SetRAT", SERI_COMM_HANDLE);
        return;
    }
    m.network_type = netType;
    report("SetRAT", SERI_OK);
}

static void register_apn(const char *call, intptr_t modemHandle, const char16 *apnName, const char16 *userName, const char16 *password, int authType)
{
    if (!is_open(modemHandle)) {
        report(call, SERI_COMM_HANDLE);
        return;
    }
    copy16(m.apn, TEXT_SIZE, apnName);
    copy16(m.user, TEXT_SIZE, userName);
    copy16(m.password, TEXT_SIZE, password);
    m.auth_type = authType;
    report(call, SERI_OK);
}

EXPORT void Register4gAPN(intptr_t modemHandle, const char16 *apnName, const char16 *userName, const char16 *password, int authType)
{
    register_apn("Register4gAPN", modemHandle, apnName, userName, password, authType);
}

EXPORT void Register3gAPN(intptr_t modemHandle, const char16 *apnName, const char16 *userName, const char16 *password, int authType)
{
    register_apn("Register3gAPN", modemHandle, apnName, userName, password, authType);
}

/* Connects unless the network type is the one that leaves this call out. */
static void connect_network(const char *call, intptr_t modemHandle, int leftOutType)
{
    if (!is_open(modemHandle)) {
        report(call, SERI_COMM_HANDLE);
        return;
    }
    if (m.network_type != leftOutType && sim_ready() && m.apn[0]) {
        m.connected = 1;
    }
    report(call, m.connected ? SERI_CONNECTED : SERI_NOT_CONNECTED);
}

EXPORT void Connect4g(intptr_t modemHandle)
{
    connect_network("Connect4g", modemHandle, NETWORK_3G);
}

EXPORT void Connect3g(intptr_t modemHandle)
{
    connect_network("Connect3g", modemHandle, NETWORK_4G);
}

EXPORT void Disconnect(intptr_t modemHandle)
{
    if (!is_open(modemHandle)) {
        report("Disconnect", SERI_COMM_HANDLE);
        return;
    }
    m.connected = 0;
    report("Disconnect", SERI_NOT_CONNECTED);
}

EXPORT void FactoryReset(intptr_t modemHandle)
{
    if (!is_open(modemHandle)) {
        report("FactoryReset", SERI_COMM_HANDLE);
        return;
    }
    m.apn[0] = m.user[0] = m.password[0] = 0;
    m.auth_type = AUTH_CHAP;
    m.network_type = NETWORK_4G;
    m.connected = 0;
    report("FactoryReset", SERI_OK);
}

EXPORT int EnablePIN(intptr_t modemHandle, int enable, const char16 *pin)
{
    if (!is_open(modemHandle)) {
        return report("EnablePIN", SERI_COMM_HANDLE);
    }
    if ((!sim_ready() && sim_state() != SERI_SIM_PIN_LOCKED) || !check_pin(pin)) {
        return report("EnablePIN", SERI_RESPONSE);
    }
    m.lock_on = enable != 0;
    return report("EnablePIN", SERI_OK);
}

EXPORT int EnterPIN(intptr_t modemHandle, const char16 *pin)
{
    if (!is_open(modemHandle)) {
        return report("EnterPIN", SERI_COMM_HANDLE);
    }
    if (sim_state() != SERI_SIM_PIN_LOCKED || !check_pin(pin)) {
        return report("EnterPIN", SERI_RESPONSE);
    }
    return report("EnterPIN", SERI_OK);
}

EXPORT int ChangePIN(intptr_t modemHandle, const char16 *oldPin, const char16 *newPin)
{
    if (!is_open(modemHandle)) {
        return report("ChangePIN", SERI_COMM_HANDLE);
    }
    if (sim_state() != SERI_SIM_UNLOCKED || !check_pin(oldPin)) {
        return report("ChangePIN", SERI_RESPONSE);
    }
    copy16(m.pin, TEXT_SIZE, newPin);
    return report("ChangePIN", SERI_OK);
}

EXPORT int EnterPUK(intptr_t modemHandle, const char16 *puk, const char16 *newPin)
{
    if (!is_open(modemHandle)) {
        return report("EnterPUK", SERI_COMM_HANDLE);
    }
    if (sim_state() != SERI_SIM_PUK_LOCKED) {
        return report("EnterPUK", SERI_RESPONSE);
    }
    if (!equal16(puk, m.puk)) {
        m.puk_left--;
        return report("EnterPUK", SERI_RESPONSE);
    }
    copy16(m.pin, TEXT_SIZE, newPin);
    m.pin_given = 1;
    m.pin_left = PIN_TRIES;
    m.puk_left = PUK_TRIES;
    return report("EnterPUK", SERI_OK);
}

EXPORT int GetSimPinState(intptr_t modemHandle, int *pinRemain, int *pukRemain)
{
    if (!is_open(modemHandle)) {
        return report("GetSimPinState", SERI_COMM_HANDLE);
    }
    *pinRemain = m.pin_left;
    *pukRemain = m.puk_left;
    return report("GetSimPinState", sim_state());
}
