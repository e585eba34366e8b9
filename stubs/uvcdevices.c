/*
 * Stand-in for the vendor's UVCDeviceControl.dll and ScsiSdkGC311.dll: the cameras are simulated
 * by the folder named by UVC_DEVICES, read on every call. One sub-folder a camera, in name order;
 * in it "name" holds the display name, a file per extension unit id holds the control's bytes as
 * hex separated by spaces, and "running" is present while the camera is in use.
 */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define MAX_CAMERAS 64
#define MAX_PATH 1024
#define MAX_UNIT 1024

typedef char CameraPath[MAX_PATH];

static int compare_paths(const void *a, const void *b)
{
    return strcmp((const char *)a, (const char *)b);
}

/* Fills paths with the camera folders in name order; -1 when the folder can't be read. */
static int list_cameras(CameraPath *paths)
{
    const char *root = getenv("UVC_DEVICES");
    DIR *dir = root ? opendir(root) : NULL;
    struct dirent *entry;
    struct stat info;
    int count = 0;

    if (!dir)
        return -1;
    while ((entry = readdir(dir)) != NULL && count < MAX_CAMERAS) {
        if (entry->d_name[0] == '.')
            continue;
        snprintf(paths[count], MAX_PATH, "%s/%s", root, entry->d_name);
        if (stat(paths[count], &info) == 0 && S_ISDIR(info.st_mode))
            count++;
    }
    closedir(dir);
    qsort(paths, count, sizeof(CameraPath), compare_paths);
    return count;
}

static int read_name(const char *camera, char *name, int size)
{
    char path[MAX_PATH];
    FILE *file;
    int ok;

    snprintf(path, sizeof path, "%s/name", camera);
    if (!(file = fopen(path, "r")))
        return 0;
    ok = fgets(name, size, file) != NULL;
    fclose(file);
    name[strcspn(name, "\r\n")] = '\0';
    return ok;
}

/* The folder of the camera with this display name, or 0 when there is none. */
static int find_camera(const char *display_name, char *camera)
{
    CameraPath paths[MAX_CAMERAS];
    char name[MAX_UNIT];
    int count = list_cameras(paths);

    for (int i = 0; i < count; i++) {
        if (read_name(paths[i], name, sizeof name) && strcmp(name, display_name) == 0) {
            strcpy(camera, paths[i]);
            return 1;
        }
    }
    return 0;
}

/* The unit's bytes and their count, or -1 when the camera or unit is missing. */
static int read_unit(const char *display_name, int id, unsigned char *bytes, char *path)
{
    char camera[MAX_PATH];
    unsigned int value;
    int count = 0;
    FILE *file;

    if (!find_camera(display_name, camera))
        return -1;
    snprintf(path, MAX_PATH, "%s/%d", camera, id);
    if (!(file = fopen(path, "r")))
        return -1;
    while (count < MAX_UNIT && fscanf(file, "%x", &value) == 1)
        bytes[count++] = (unsigned char)value;
    fclose(file);
    return count;
}

void *CreateInstance(void)
{
    static int instance;
    return &instance;
}

void DisposeInstance(void *instance)
{
    (void)instance;
}

int GetDeviceCount(void *instance, int *count)
{
    CameraPath paths[MAX_CAMERAS];
    int found = list_cameras(paths);

    (void)instance;
    *count = found < 0 ? 0 : found;
    return 1;
}

int GetDeviceDisplayName(void *instance, int index, char *display_name)
{
    CameraPath paths[MAX_CAMERAS];

    (void)instance;
    if (index < 0 || index >= list_cameras(paths))
        return 0;
    return read_name(paths[index], display_name, MAX_UNIT);
}

int GetExtensionUnit(void *instance, const char *display_name, int id, unsigned char *content, int *size)
{
    char path[MAX_PATH];
    int count = read_unit(display_name, id, content, path);

    (void)instance;
    if (count < 0)
        return 0;
    *size = count;
    return 1;
}

/* Overwrites the first bytes of the control; a control keeps its length. */
int SetExtensionUnit(void *instance, const char *display_name, int id, const unsigned char *content, int size)
{
    unsigned char bytes[MAX_UNIT];
    char path[MAX_PATH];
    int count = read_unit(display_name, id, bytes, path);
    FILE *file;

    (void)instance;
    if (count < 0 || !(file = fopen(path, "w")))
        return 0;
    memcpy(bytes, content, size < count ? size : count);
    for (int i = 0; i < count; i++)
        fprintf(file, i ? " %X" : "%X", bytes[i]);
    fputc('\n', file);
    fclose(file);
    return 1;
}

int IsDeviceRunning(int *is_running, int device_type)
{
    CameraPath paths[MAX_CAMERAS];
    char path[MAX_PATH];
    struct stat info;
    int count = list_cameras(paths);

    (void)device_type;
    if (count < 0)
        return 0;
    *is_running = 0;
    for (int i = 0; i < count; i++) {
        snprintf(path, sizeof path, "%s/running", paths[i]);
        if (stat(path, &info) == 0)
            *is_running = 1;
    }
    return 1;
}
