/*
 * Stand-in for the vendor's native video engine, TVSUnmanaged.dll, which can't be had.
 * It exports the entry points that VSEngine declares and reads YUV4MPEG2 (.y4m) streams only.
 * It plays by reporting each frame's progress at the clip's frame rate, analyses the deshake
 * range by giving every graph type the same measure for each frame, the mean absolute difference
 * of its luma plane from the previous frame's (0 for the clip's first frame), and saves by copying
 * the header and the frames of the deshake range, whatever the save type.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#include <windows.h>
#define EXPORT __declspec(dllexport)
#define CALL __stdcall
typedef wchar_t path_char;
#define open_file _wfopen
#define MODE_READ L"rb"
#define MODE_WRITE L"wb"
#else
#include <pthread.h>
#include <time.h>
#define EXPORT __attribute__((visibility("default")))
#define CALL
typedef char path_char;
#define open_file fopen
#define MODE_READ "rb"
#define MODE_WRITE "wb"
#endif

/* VSEngine.VSE_Errors and VSEngine.VSE_CallbackStates */
enum { GenericFailure = -1, Success = 0, FileNotLoaded = 1, VideoCodecNotSupported = 2 };
enum { Running = 0, Stopped = 1, Muxing = 2, Completed = 3 };
/* VSEngine.VSE_RealtimeCallbackType has six values */
#define GRAPH_TYPES 6

typedef int (CALL *ProgressCallback)(double dProgress, int nState);
typedef int (CALL *RealTimeGraphCallback)(int nFrame, float fData);

/* Laid out like VSEngine.VideoData */
typedef struct
{
    int width;
    int height;
    int frame_count;
    int frame_size;
    double frame_rate;
    int bit_rate;
    double play_time;
    void *handle;
    void *bytes;
} VideoData;

static ProgressCallback g_play;
static RealTimeGraphCallback g_graph[GRAPH_TYPES];

/* The loaded clip: the open stream, or NULL before a clip is loaded */
static FILE *g_file;
static long g_frame_bytes;
static long g_luma_bytes;
static int g_frame_count;
static double g_frame_rate;
/* The deshake range, in seconds */
static double g_range_start;
static double g_range_end;

/* Playback: the next frame to play, and the thread that plays */
static volatile int g_position;
static volatile int g_stop;
static volatile int g_playing;
static volatile int g_stop_analysis;
#ifdef _WIN32
static HANDLE g_thread;
#else
static pthread_t g_thread;
static int g_has_thread;
#endif

/* Values that the setters keep */
static int g_volume;
static int g_mute;
static int g_rotation;
static int g_scan_flags;
static int g_view_flags;

static void report(ProgressCallback callback, double progress, int state)
{
    if (callback)
    {
        callback(progress, state);
    }
}

static void play(void)
{
    while (!g_stop && g_position < g_frame_count)
    {
        int frame = g_position;
        g_position = frame + 1;
        report(g_play, (double)frame / g_frame_count, Running);
#ifdef _WIN32
        Sleep((DWORD)(1000 / g_frame_rate));
#else
        {
            double seconds = 1 / g_frame_rate;
            struct timespec wait;
            wait.tv_sec = (time_t)seconds;
            wait.tv_nsec = (long)((seconds - (double)wait.tv_sec) * 1e9);
            nanosleep(&wait, NULL);
        }
#endif
    }
    report(g_play, (double)g_position / g_frame_count, Stopped);
    g_playing = 0;
}

#ifdef _WIN32
static DWORD WINAPI play_thread(LPVOID unused)
{
    (void)unused;
    play();
    return 0;
}
#else
static void *play_thread(void *unused)
{
    (void)unused;
    play();
    return NULL;
}
#endif

/* Stops playback and waits for the thread, unless the thread itself asks. */
static void stop_playing(void)
{
    g_stop = 1;
#ifdef _WIN32
    if (g_thread)
    {
        if (GetThreadId(g_thread) != GetCurrentThreadId())
        {
            WaitForSingleObject(g_thread, INFINITE);
        }
        CloseHandle(g_thread);
        g_thread = NULL;
    }
#else
    if (g_has_thread)
    {
        if (pthread_equal(g_thread, pthread_self()))
        {
            pthread_detach(g_thread);
        }
        else
        {
            pthread_join(g_thread, NULL);
        }
        g_has_thread = 0;
    }
#endif
}

static void unload(void)
{
    stop_playing();
    if (g_file)
    {
        fclose(g_file);
        g_file = NULL;
    }
}

static int in_range(int frame)
{
    double time = frame / g_frame_rate;
    return time >= g_range_start && time < g_range_end;
}

static int frames_in_range(void)
{
    int frame;
    int count = 0;
    for (frame = 0; frame < g_frame_count; frame++)
    {
        count += in_range(frame);
    }
    return count;
}

/* Bytes of one picture in the stream's colour space; 4:2:0 when the header names none. */
static long picture_bytes(long width, long height, const char *colour)
{
    long chroma = ((width + 1) / 2) * ((height + 1) / 2);
    if (strncmp(colour, "mono", 4) == 0)
    {
        chroma = 0;
    }
    else if (strncmp(colour, "444", 3) == 0)
    {
        chroma = width * height;
    }
    else if (strncmp(colour, "422", 3) == 0)
    {
        chroma = ((width + 1) / 2) * height;
    }
    return width * height + 2 * chroma;
}

/* The mean absolute difference of two pictures' luma planes */
static float luma_difference(const char *picture, const char *previous)
{
    long i;
    double sum = 0;
    for (i = 0; i < g_luma_bytes; i++)
    {
        sum += abs((unsigned char)picture[i] - (unsigned char)previous[i]);
    }
    return (float)(sum / g_luma_bytes);
}

/* Reads the next frame's header line and picture; 1 when the frame is whole. */
static int read_frame(FILE *file, char *line, int line_size, char *picture)
{
    return fgets(line, line_size, file) && strncmp(line, "FRAME", 5) == 0
        && fread(picture, 1, (size_t)g_frame_bytes, file) == (size_t)g_frame_bytes;
}

EXPORT int CALL InitUnmanaged(ProgressCallback pcPlayCallback)
{
    unload();
    memset(g_graph, 0, sizeof g_graph);
    g_play = pcPlayCallback;
    return Success;
}

EXPORT int CALL DestroyUnmanaged(void)
{
    unload();
    memset(g_graph, 0, sizeof g_graph);
    g_play = NULL;
    return Success;
}

EXPORT int CALL LoadFile(const path_char *strFilePath, VideoData *data)
{
    char line[1024];
    char *token;
    char *picture;
    const char *colour = "";
    int width = 0;
    int height = 0;
    int rate = 0;
    int scale = 0;
    int count = 0;
    long size;
    FILE *file;

    unload();
    file = open_file(strFilePath, MODE_READ);
    if (!file)
    {
        return FileNotLoaded;
    }
    if (!fgets(line, sizeof line, file) || strncmp(line, "YUV4MPEG2 ", 10) != 0 || !strchr(line, '\n'))
    {
        fclose(file);
        return VideoCodecNotSupported;
    }
    for (token = strtok(line + 10, " \n"); token; token = strtok(NULL, " \n"))
    {
        switch (token[0])
        {
        case 'W': width = atoi(token + 1); break;
        case 'H': height = atoi(token + 1); break;
        case 'F': sscanf(token + 1, "%d:%d", &rate, &scale); break;
        case 'C': colour = token + 1; break;
        }
    }
    if (width <= 0 || height <= 0 || rate <= 0 || scale <= 0)
    {
        fclose(file);
        return VideoCodecNotSupported;
    }

    g_frame_bytes = picture_bytes(width, height, colour);
    g_luma_bytes = (long)width * height;
    picture = malloc((size_t)g_frame_bytes);
    while (picture && read_frame(file, line, sizeof line, picture))
    {
        count++;
    }
    free(picture);
    fseek(file, 0, SEEK_END);
    size = ftell(file);

    g_file = file;
    g_frame_count = count;
    g_frame_rate = (double)rate / scale;
    g_range_start = 0;
    g_range_end = count / g_frame_rate;
    g_position = 0;

    data->width = width;
    data->height = height;
    data->frame_count = count;
    data->frame_size = width * height * 3;
    data->frame_rate = g_frame_rate;
    data->play_time = g_range_end;
    data->bit_rate = count > 0 ? (int)(size * 8.0 / data->play_time) : 0;
    data->handle = NULL;
    data->bytes = NULL;
    return Success;
}

EXPORT int CALL Start(int bResetToStart)
{
    if (!g_file)
    {
        return FileNotLoaded;
    }
    if (g_playing)
    {
        return Success;
    }
    stop_playing();
    if (bResetToStart || g_position >= g_frame_count)
    {
        g_position = 0;
    }
    g_stop = 0;
    g_playing = 1;
#ifdef _WIN32
    g_thread = CreateThread(NULL, 0, play_thread, NULL, 0, NULL);
    if (!g_thread)
#else
    g_has_thread = pthread_create(&g_thread, NULL, play_thread, NULL) == 0;
    if (!g_has_thread)
#endif
    {
        g_playing = 0;
        return GenericFailure;
    }
    return Success;
}

EXPORT int CALL Stop(void)
{
    stop_playing();
    return Success;
}

EXPORT int CALL Seek(double dPosition)
{
    int frame = (int)(dPosition * g_frame_rate + 0.5);
    if (!g_file)
    {
        return FileNotLoaded;
    }
    g_position = frame < 0 ? 0 : (frame > g_frame_count ? g_frame_count : frame);
    return Success;
}

EXPORT int CALL SetDeshakeRange(double dStart, double dEnd)
{
    if (!g_file)
    {
        return FileNotLoaded;
    }
    g_range_start = dStart;
    g_range_end = dEnd;
    return Success;
}

EXPORT int CALL StartAnalysis(ProgressCallback pcAnalysisCallback)
{
    char line[1024];
    char *picture;
    char *previous;
    char *swap;
    float difference;
    int frame;
    int type;
    int done = 0;
    int total;

    if (!g_file)
    {
        return FileNotLoaded;
    }
    picture = malloc((size_t)g_frame_bytes);
    previous = malloc((size_t)g_frame_bytes);
    if (!picture || !previous)
    {
        free(picture);
        free(previous);
        return GenericFailure;
    }
    total = frames_in_range();
    g_stop_analysis = 0;
    fseek(g_file, 0, SEEK_SET);
    fgets(line, sizeof line, g_file);
    for (frame = 0; frame < g_frame_count && !g_stop_analysis
        && read_frame(g_file, line, sizeof line, picture); frame++)
    {
        if (in_range(frame))
        {
            difference = frame > 0 ? luma_difference(picture, previous) : 0.0f;
            for (type = 0; type < GRAPH_TYPES; type++)
            {
                if (g_graph[type])
                {
                    g_graph[type](frame, difference);
                }
            }
            report(pcAnalysisCallback, (double)++done / total, Running);
        }
        swap = previous;
        previous = picture;
        picture = swap;
    }
    free(picture);
    free(previous);
    report(pcAnalysisCallback, 1.0, Completed);
    return Success;
}

EXPORT int CALL StopAnalysis(void)
{
    g_stop_analysis = 1;
    return Success;
}

EXPORT int CALL SaveFile(const path_char *strFilePath, int type, ProgressCallback pcCallback)
{
    char line[1024];
    char *picture;
    int frame;
    int done = 0;
    int total;
    FILE *out;

    (void)type;
    if (!g_file)
    {
        return FileNotLoaded;
    }
    out = open_file(strFilePath, MODE_WRITE);
    picture = malloc((size_t)g_frame_bytes);
    if (!out || !picture)
    {
        if (out)
        {
            fclose(out);
        }
        free(picture);
        return GenericFailure;
    }

    total = frames_in_range();
    fseek(g_file, 0, SEEK_SET);
    fgets(line, sizeof line, g_file);
    fputs(line, out);
    for (frame = 0; frame < g_frame_count && read_frame(g_file, line, sizeof line, picture); frame++)
    {
        if (in_range(frame))
        {
            fputs(line, out);
            fwrite(picture, 1, (size_t)g_frame_bytes, out);
            report(pcCallback, (double)++done / total, Muxing);
        }
    }
    free(picture);
    if (fclose(out) != 0)
    {
        return GenericFailure;
    }
    report(pcCallback, 1.0, Completed);
    return Success;
}

EXPORT int CALL SetVolume(int nVolume)
{
    g_volume = nVolume;
    return Success;
}

EXPORT int CALL ToggleMute(int bMute)
{
    g_mute = bMute;
    return Success;
}

EXPORT int CALL SetDeshakeScanFlags(int nDeshakeOptions)
{
    g_scan_flags = nDeshakeOptions;
    return Success;
}

EXPORT int CALL SetDeshakeViewFlags(int nDeshakeOptions)
{
    g_view_flags = nDeshakeOptions;
    return Success;
}

EXPORT int CALL RegisterForGraphCallback(RealTimeGraphCallback graphCallBack, int nCallbackType)
{
    if (nCallbackType < 0 || nCallbackType >= GRAPH_TYPES)
    {
        return GenericFailure;
    }
    g_graph[nCallbackType] = graphCallBack;
    return Success;
}

EXPORT int CALL SetRotation(int nRotation)
{
    g_rotation = nRotation;
    return Success;
}
