/*
 * Stand-in for the program's native guard library (NexusGuard.dll), which is not available here.
 * Built with gcc into the program's output folder under the name NexusGuard.dll (the runtime loads
 * the ELF file by that name). Exports as the program declares them (NexusGuardNative.cs):
 *  - VerifySystemIntegrity, EnforceAntiTamper: 1 (checks pass); StartNexusWatchdog: no-op;
 *  - GetNativeMachineHwid: this machine's id (/etc/machine-id, else the boot id);
 *  - DerivePayloadKey: a hex key derived from the input and the machine id;
 *  - IsDebuggerPresentNative: 1 when a tracer is attached (TracerPid in /proc/self/status);
 *  - VerifyVipLicenseNative: always 0 (a licence check: this stand-in refuses every key).
 */
#include <stdio.h>
#include <string.h>
#include <stdint.h>

/* The machine id; where the system has none, the kernel's per-boot id stands in. */
static void read_machine_id(char *out, int cap)
{
    const char *files[] = { "/etc/machine-id", "/var/lib/dbus/machine-id", "/proc/sys/kernel/random/boot_id" };
    out[0] = '\0';
    for (int i = 0; i < 3 && out[0] == '\0'; i++) {
        FILE *f = fopen(files[i], "r");
        if (!f) continue;
        if (!fgets(out, cap, f)) out[0] = '\0';
        out[strcspn(out, "\r\n")] = '\0';
        fclose(f);
    }
}

int VerifySystemIntegrity(void) { return 1; }

int EnforceAntiTamper(void) { return 1; }

void StartNexusWatchdog(void) { }

void GetNativeMachineHwid(char *buf, int cap)
{
    if (!buf || cap <= 0) return;
    read_machine_id(buf, cap);
}

void DerivePayloadKey(const char *in, char *buf, int cap)
{
    char id[256];
    uint64_t h = 1469598103934665603ULL; /* FNV-1a over input, separator and machine id */
    const char *parts[3];
    int p, n = 0;
    if (!buf || cap <= 0) return;
    read_machine_id(id, sizeof id);
    parts[0] = in ? in : ""; parts[1] = "|"; parts[2] = id;
    buf[0] = '\0';
    for (int round = 0; round < 4 && n + 16 < cap; round++) {
        for (p = 0; p < 3; p++)
            for (const unsigned char *c = (const unsigned char *)parts[p]; *c; c++) { h ^= *c; h *= 1099511628211ULL; }
        h ^= (uint64_t)round; h *= 1099511628211ULL;
        n += snprintf(buf + n, cap - n, "%016llx", (unsigned long long)h);
    }
}

int IsDebuggerPresentNative(void)
{
    char line[256];
    int tracer = 0;
    FILE *f = fopen("/proc/self/status", "r");
    if (!f) return 0;
    while (fgets(line, sizeof line, f))
        if (sscanf(line, "TracerPid: %d", &tracer) == 1) break;
    fclose(f);
    return tracer != 0;
}

int VerifyVipLicenseNative(const char *key, const char *hwid)
{
    (void)key; (void)hwid;
    return 0;
}
