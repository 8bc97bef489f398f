/* Stand-in for iOS's /usr/lib/libSystem.dylib: the calls that src/ makes, answered from this
 * machine (uname, sysconf, /proc/self/statm), and the ASL calls, which search the plain-text
 * system log that the SYSTEM_LOG_FILE environment variable names (see SystemLog.cs). */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/utsname.h>
#include <unistd.h>

#define KERN_SUCCESS 0
#define KERN_INVALID_ARGUMENT 4

/* sysctlbyname: hw.machine and hw.ncpu. The length is 32 bits, as SysCtl lays it out. */
int sysctlbyname(const char *name, void *oldp, uint32_t *oldlenp, void *newp, size_t newlen)
{
    struct utsname host;
    int ncpu;
    const void *value;
    uint32_t length;

    if (strcmp(name, "hw.machine") == 0 && uname(&host) == 0) {
        value = host.machine;
        length = strlen(host.machine) + 1;
    } else if (strcmp(name, "hw.ncpu") == 0) {
        ncpu = (int) sysconf(_SC_NPROCESSORS_ONLN);
        value = &ncpu;
        length = sizeof ncpu;
    } else {
        return -1;
    }
    if (oldp == NULL) {
        *oldlenp = length;
        return 0;
    }
    if (*oldlenp < length)
        return -1;
    memcpy(oldp, value, length);
    *oldlenp = length;
    return 0;
}

/* The task port of this process, read through dlsym as on iOS. */
intptr_t mach_task_self_;

__attribute__((constructor)) static void init_task_port(void)
{
    mach_task_self_ = getpid();
}

struct task_basic_info {
    int suspend_count;
    int virtual_size;
    int resident_size;
    long user_time;
    long system_time;
    int policy;
};

int task_info(int target_task, int flavor, struct task_basic_info *info, int *count)
{
    long pages_virtual, pages_resident;
    FILE *statm;

    if (target_task != mach_task_self_ || flavor != 4)
        return KERN_INVALID_ARGUMENT;
    statm = fopen("/proc/self/statm", "r");
    if (statm == NULL)
        return KERN_INVALID_ARGUMENT;
    if (fscanf(statm, "%ld %ld", &pages_virtual, &pages_resident) != 2) {
        fclose(statm);
        return KERN_INVALID_ARGUMENT;
    }
    fclose(statm);
    memset(info, 0, sizeof *info);
    info->virtual_size = (int) (pages_virtual * sysconf(_SC_PAGESIZE));
    info->resident_size = (int) (pages_resident * sysconf(_SC_PAGESIZE));
    return KERN_SUCCESS;
}

int mach_host_self(void)
{
    return 1;
}

int host_page_size(int host, int *page_size)
{
    if (host != mach_host_self())
        return KERN_INVALID_ARGUMENT;
    *page_size = (int) sysconf(_SC_PAGESIZE);
    return KERN_SUCCESS;
}

/* host_statistics, HOST_VM_INFO: twelve 32-bit counters, of which the free page count is filled. */
int host_statistics(int host, int flavor, int *info, int *count)
{
    if (host != mach_host_self() || flavor != 2 || *count < 12)
        return KERN_INVALID_ARGUMENT;
    memset(info, 0, 12 * sizeof(int));
    info[0] = (int) sysconf(_SC_AVPHYS_PAGES);
    *count = 12;
    return KERN_SUCCESS;
}

/* ASL: a message or a query holds key-value pairs; a search gives the matching lines of the log. */
#define ASL_QUERY_OP_EQUAL 1
#define ASL_MAX_KEYS 8

typedef struct {
    int count;
    char *keys[ASL_MAX_KEYS];
    char *values[ASL_MAX_KEYS];
} asl_object;

typedef struct {
    size_t count, next;
    asl_object **messages;
} asl_response;

asl_object *asl_new(uint32_t type)
{
    return calloc(1, sizeof(asl_object));
}

static void asl_put(asl_object *object, const char *key, const char *value)
{
    object->keys[object->count] = strdup(key);
    object->values[object->count] = strdup(value);
    object->count++;
}

int asl_set_query(asl_object *query, const char *key, const char *value, uint32_t op)
{
    if (op != ASL_QUERY_OP_EQUAL || query->count == ASL_MAX_KEYS)
        return -1;
    asl_put(query, key, value);
    return 0;
}

const char *asl_get(asl_object *message, const char *key)
{
    int i;
    for (i = 0; i < message->count; i++)
        if (strcmp(message->keys[i], key) == 0)
            return message->values[i];
    return NULL;
}

void asl_free(asl_object *object)
{
    int i;
    if (object == NULL)
        return;
    for (i = 0; i < object->count; i++) {
        free(object->keys[i]);
        free(object->values[i]);
    }
    free(object);
}

static int asl_matches(asl_object *message, asl_object *query)
{
    int i;
    const char *value;
    for (i = 0; i < query->count; i++) {
        value = asl_get(message, query->keys[i]);
        if (value == NULL || strcmp(value, query->values[i]) != 0)
            return 0;
    }
    return 1;
}

asl_response *asl_search(void *client, asl_object *query)
{
    static const char *keys[] = { "PID", "Time", "Sender", "Message" };
    asl_response *response = calloc(1, sizeof(asl_response));
    const char *path = getenv("SYSTEM_LOG_FILE");
    FILE *log = path != NULL ? fopen(path, "r") : NULL;
    char *line = NULL, *rest, *field;
    size_t capacity = 0;
    ssize_t length;
    asl_object *message;
    int i;

    if (log == NULL)
        return response;
    while ((length = getline(&line, &capacity, log)) > 0) {
        if (line[length - 1] == '\n')
            line[length - 1] = '\0';
        message = asl_new(0);
        rest = line;
        for (i = 0; i < 4 && rest != NULL; i++) {
            field = i < 3 ? strsep(&rest, "\t") : rest;
            asl_put(message, keys[i], field);
        }
        if (!asl_matches(message, query)) {
            asl_free(message);
            continue;
        }
        response->messages = realloc(response->messages, (response->count + 1) * sizeof(asl_object *));
        response->messages[response->count++] = message;
    }
    free(line);
    fclose(log);
    return response;
}

asl_object *aslresponse_next(asl_response *response)
{
    if (response == NULL || response->next == response->count)
        return NULL;
    return response->messages[response->next++];
}

void aslresponse_free(asl_response *response)
{
    size_t i;
    if (response == NULL)
        return;
    for (i = 0; i < response->count; i++)
        asl_free(response->messages[i]);
    free(response->messages);
    free(response);
}
