/*
 * Stand-in for the licence module iActivate.dll (Activate / Verify, cdecl), for running under
 * Mono off Windows. The real module's key format is not in the tree and none is made: this
 * stand-in refuses every key. Both calls return a pointer to a KeyState (the layout of
 * ToolsHelper.RegisterInfo.KeyState) whose valid is 0 and whose other fields are 0.
 */
#include <string.h>

typedef struct
{
    int valid; /* a 4-byte BOOL, as the managed bool field is marshalled */
    int activiate;
    int license;
    int quota;
    int duration;
    int timelimitation;
    int versiolimitation;
    int version1;
    int version2;
    int version3;
    int year;
    int month;
    int day;
} KeyState;

static KeyState refused;

static KeyState *refuse(void)
{
    memset(&refused, 0, sizeof refused);
    return &refused;
}

KeyState *Activate(const char *registerKey, char id1, char id2)
{
    (void)registerKey;
    (void)id1;
    (void)id2;
    return refuse();
}

KeyState *Verify(const char *registerKey, char id1, char id2)
{
    (void)registerKey;
    (void)id1;
    (void)id2;
    return refuse();
}
