/*
 * Stand-in for the ZReader native reader library (the four calls ZRIntf declares), built with gcc
 * into libZReader.so.
 *
 * Readers and cards come from the folder named by the environment variable ZREADER_STUB_DIR: a
 * reader is on a port while a file named after the port (its last path part, e.g. /dev/ttyS0 ->
 * ttyS0, COM3 -> COM3) exists there. The file's content is the card in place as hex (e.g.
 * "04A1B2C3", whitespace ignored, at most 15 bytes); empty or not hex: no card. A 5-byte number is
 * reported as an EM card, any other length as a Mifare card.
 *
 * ZR_Rd_Open fails (negative) on a port without a reader. ZR_Rd_FindCard fills the card type and
 * the 16-byte number (byte 0 the length, then the number), or returns -103 with ZR_CD_UNDEF when
 * there is no card. ZR_Rd_SetNotification starts a thread that reads the file (every 100 ms unless
 * the settings say otherwise) and calls the callback with 100 and a ZR_CARD_INFO when a card
 * appears or changes (a card already there counts as appearing) and with 101 when it goes; a
 * change counts once two readings in a row agree.
 * ZR_Rd_Close stops the thread and frees the handle.
 *
 * The structs are packed (no padding) and must match ZRIntf.cs field for field.
 */
#include <errno.h>
#include <limits.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

#define ZR_OK 0
#define ZR_E_INVALIDARG (-1)
#define ZR_E_NOREADER (-2)
#define ZR_E_HANDLE (-3)
#define ZR_E_TOOMANY (-4)
#define ZR_E_THREAD (-5)
#define ZR_E_NOCARD (-103)

#define ZP_PORT_COM 1
#define ZR_RD_Z2U 1
#define ZR_CD_UNDEF 0
#define ZR_CD_EM 1
#define ZR_CD_MF 2

#define ZR_NM_CARD 100
#define ZR_NM_CARD_REMOVED 101

#define MAX_READERS 256
#define DEFAULT_PERIOD_MS 100

#pragma pack(push, 1)
typedef struct
{
  int32_t nType;
  const char *pszName;
  uint32_t nSpeed;
  int32_t nRdType;
  uint32_t nTimeout;
  uint32_t nFlags;
} ZR_RD_OPEN_PARAMS;

typedef struct
{
  int32_t nType;
  uint32_t nSn;
  uint32_t nVersion;
} ZR_RD_INFO;

typedef int (*ZR_RD_NOTIFYPROC)(uint32_t nMsg, void *nMsgParam, void *pUserData);

typedef struct
{
  uint32_t nNMask;
  ZR_RD_NOTIFYPROC pfnNotifyProc;
  void *pUserData;
  uint32_t nCheckCardPeriod;
  uint32_t nReserved;
} ZR_RD_NOTIFY_SETTINGS;

typedef struct
{
  int32_t nType;
  uint8_t nNum[16];
} ZR_CARD_INFO;
#pragma pack(pop)

typedef struct
{
  int used;
  unsigned generation;
  char path[PATH_MAX];
  int notifying;
  unsigned notifyGeneration;
  pthread_t thread;
  pthread_cond_t wake;
  ZR_RD_NOTIFY_SETTINGS settings;
} reader;

typedef struct
{
  unsigned index;
  unsigned generation;
  unsigned notifyGeneration;
} watch_arg;

static pthread_mutex_t mLock = PTHREAD_MUTEX_INITIALIZER;
static reader mReaders[MAX_READERS];
static int mInitialized;

static void initReaders(void)
{
  if (mInitialized)
    return;
  for (unsigned i = 0; i < MAX_READERS; i++)
    pthread_cond_init(&mReaders[i].wake, NULL);
  mInitialized = 1;
}

static void *makeHandle(unsigned index, unsigned generation)
{
  return (void *)(((uintptr_t)generation << 16) | (uintptr_t)(index + 1));
}

/* The reader a handle names, or NULL; call with mLock held. */
static reader *findReader(void *handle, unsigned *index)
{
  uintptr_t value = (uintptr_t)handle;
  unsigned slot = (unsigned)(value & 0xFFFF);
  if (slot == 0 || slot > MAX_READERS)
    return NULL;

  reader *r = &mReaders[slot - 1];
  if (!r->used || makeHandle(slot - 1, r->generation) != handle)
    return NULL;

  if (index)
    *index = slot - 1;
  return r;
}

static int hexValue(char c)
{
  if (c >= '0' && c <= '9')
    return c - '0';
  if (c >= 'a' && c <= 'f')
    return c - 'a' + 10;
  if (c >= 'A' && c <= 'F')
    return c - 'A' + 10;
  return -1;
}

/* Reads the port's file: 1 and the card when there is one, 0 when none, -1 when the file is gone. */
static int readCard(const char *path, int32_t *type, uint8_t number[16])
{
  memset(number, 0, 16);
  *type = ZR_CD_UNDEF;

  FILE *file = fopen(path, "r");
  if (!file)
    return errno == ENOENT || errno == ENOTDIR ? -1 : 0;

  char text[256];
  size_t length = fread(text, 1, sizeof(text) - 1, file);
  fclose(file);
  text[length] = 0;

  uint8_t bytes[15];
  unsigned count = 0;
  int high = -1;
  for (size_t i = 0; i < length; i++)
  {
    if (text[i] == ' ' || text[i] == '\t' || text[i] == '\r' || text[i] == '\n')
      continue;

    int value = hexValue(text[i]);
    if (value < 0)
      return 0;

    if (high < 0)
    {
      high = value;
      continue;
    }

    if (count < sizeof(bytes))
      bytes[count++] = (uint8_t)(high << 4 | value);
    high = -1;
  }

  if (high >= 0 || count == 0)
    return 0;

  number[0] = (uint8_t)count;
  memcpy(number + 1, bytes, count);
  *type = count == 5 ? ZR_CD_EM : ZR_CD_MF;
  return 1;
}

static const char *portBaseName(const char *port)
{
  const char *base = port;
  for (const char *c = port; *c; c++)
  {
    if (*c == '/' || *c == '\\')
      base = c + 1;
  }
  return base;
}

/* Is the reader's notification thread still wanted; call with mLock held. */
static int isWatching(const watch_arg *arg)
{
  reader *r = &mReaders[arg->index];
  return r->used && r->generation == arg->generation && r->notifying
    && r->notifyGeneration == arg->notifyGeneration;
}

static void *watchCard(void *param)
{
  watch_arg arg = *(watch_arg *)param;
  free(param);

  reader *r = &mReaders[arg.index];
  /* What was reported, and the previous reading: a change is reported once two readings in a row
     agree, so a file caught half written is not taken for a card or its removal. */
  int hasCard = 0;
  uint8_t lastNumber[16] = { 0 };
  int readBefore = 0;
  int foundBefore = 0;
  uint8_t numberBefore[16] = { 0 };

  pthread_mutex_lock(&mLock);
  while (isWatching(&arg))
  {
    char path[PATH_MAX];
    ZR_RD_NOTIFY_SETTINGS settings = r->settings;
    strcpy(path, r->path);
    pthread_mutex_unlock(&mLock);

    ZR_CARD_INFO card;
    int found = readCard(path, &card.nType, card.nNum) == 1;
    int steady = readBefore && found == foundBefore
      && memcmp(numberBefore, card.nNum, sizeof(numberBefore)) == 0;
    readBefore = 1;
    foundBefore = found;
    memcpy(numberBefore, card.nNum, sizeof(numberBefore));

    if (!steady)
    {
      /* wait for the next reading */
    }
    else if (found && (!hasCard || memcmp(lastNumber, card.nNum, sizeof(lastNumber)) != 0))
    {
      hasCard = 1;
      memcpy(lastNumber, card.nNum, sizeof(lastNumber));
      settings.pfnNotifyProc(ZR_NM_CARD, &card, settings.pUserData);
    }
    else if (!found && hasCard)
    {
      hasCard = 0;
      memset(lastNumber, 0, sizeof(lastNumber));
      settings.pfnNotifyProc(ZR_NM_CARD_REMOVED, NULL, settings.pUserData);
    }

    unsigned period = settings.nCheckCardPeriod ? settings.nCheckCardPeriod : DEFAULT_PERIOD_MS;
    struct timespec until;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += period / 1000;
    until.tv_nsec += (long)(period % 1000) * 1000000L;
    if (until.tv_nsec >= 1000000000L)
    {
      until.tv_sec++;
      until.tv_nsec -= 1000000000L;
    }

    pthread_mutex_lock(&mLock);
    if (isWatching(&arg))
      pthread_cond_timedwait(&r->wake, &mLock, &until);
  }
  pthread_mutex_unlock(&mLock);
  return NULL;
}

/* Ends the reader's notification thread and waits for it unless it is the caller. */
static void stopWatching(reader *r)
{
  pthread_mutex_lock(&mLock);
  int notifying = r->notifying;
  pthread_t thread = r->thread;
  r->notifying = 0;
  r->notifyGeneration++;
  pthread_cond_broadcast(&r->wake);
  pthread_mutex_unlock(&mLock);

  if (!notifying)
    return;
  if (pthread_equal(thread, pthread_self()))
    pthread_detach(thread);
  else
    pthread_join(thread, NULL);
}

int ZR_Rd_Open(void **pHandle, const ZR_RD_OPEN_PARAMS *pParams, ZR_RD_INFO *pInfo)
{
  if (!pHandle || !pParams || !pParams->pszName || pParams->nType != ZP_PORT_COM)
    return ZR_E_INVALIDARG;
  *pHandle = NULL;

  const char *folder = getenv("ZREADER_STUB_DIR");
  const char *base = portBaseName(pParams->pszName);
  if (!folder || !*folder || !*base || strcmp(base, ".") == 0 || strcmp(base, "..") == 0)
    return ZR_E_NOREADER;

  char path[PATH_MAX];
  if (snprintf(path, sizeof(path), "%s/%s", folder, base) >= (int)sizeof(path))
    return ZR_E_NOREADER;

  struct stat info;
  if (stat(path, &info) != 0 || !S_ISREG(info.st_mode))
    return ZR_E_NOREADER;

  pthread_mutex_lock(&mLock);
  initReaders();
  unsigned index = 0;
  while (index < MAX_READERS && mReaders[index].used)
    index++;
  if (index == MAX_READERS)
  {
    pthread_mutex_unlock(&mLock);
    return ZR_E_TOOMANY;
  }

  reader *r = &mReaders[index];
  r->used = 1;
  r->generation = (r->generation + 1) & 0xFFFF;
  if (r->generation == 0)
    r->generation = 1;
  strcpy(r->path, path);
  r->notifying = 0;
  *pHandle = makeHandle(index, r->generation);
  pthread_mutex_unlock(&mLock);

  if (pInfo)
  {
    uint32_t serial = 0;
    for (const char *c = base; *c; c++)
      serial = serial * 31 + (uint8_t)*c;

    pInfo->nType = pParams->nRdType ? pParams->nRdType : ZR_RD_Z2U;
    pInfo->nSn = serial % 100000;
    pInfo->nVersion = 0x0100;
  }
  return ZR_OK;
}

int ZR_Rd_SetNotification(void *handle, const ZR_RD_NOTIFY_SETTINGS *pSettings)
{
  pthread_mutex_lock(&mLock);
  reader *r = findReader(handle, NULL);
  pthread_mutex_unlock(&mLock);
  if (!r)
    return ZR_E_HANDLE;

  stopWatching(r);
  if (!pSettings || !pSettings->nNMask || !pSettings->pfnNotifyProc)
    return ZR_OK;

  watch_arg *arg = malloc(sizeof(watch_arg));
  if (!arg)
    return ZR_E_THREAD;

  pthread_mutex_lock(&mLock);
  unsigned index;
  if (findReader(handle, &index) != r)
  {
    pthread_mutex_unlock(&mLock);
    free(arg);
    return ZR_E_HANDLE;
  }

  r->settings = *pSettings;
  r->notifying = 1;
  arg->index = index;
  arg->generation = r->generation;
  arg->notifyGeneration = r->notifyGeneration;
  if (pthread_create(&r->thread, NULL, watchCard, arg) != 0)
  {
    r->notifying = 0;
    pthread_mutex_unlock(&mLock);
    free(arg);
    return ZR_E_THREAD;
  }
  pthread_mutex_unlock(&mLock);
  return ZR_OK;
}

int ZR_Rd_FindCard(void *handle, int32_t *pType, uint8_t *pNumber)
{
  if (!pType || !pNumber)
    return ZR_E_INVALIDARG;

  char path[PATH_MAX];
  pthread_mutex_lock(&mLock);
  reader *r = findReader(handle, NULL);
  if (r)
    strcpy(path, r->path);
  pthread_mutex_unlock(&mLock);
  if (!r)
    return ZR_E_HANDLE;

  switch (readCard(path, pType, pNumber))
  {
    case 1:
      return ZR_OK;
    case 0:
      return ZR_E_NOCARD;
    default:
      return ZR_E_NOREADER;
  }
}

int ZR_Rd_Close(void *handle)
{
  pthread_mutex_lock(&mLock);
  reader *r = findReader(handle, NULL);
  pthread_mutex_unlock(&mLock);
  if (!r)
    return ZR_E_HANDLE;

  stopWatching(r);

  pthread_mutex_lock(&mLock);
  if (findReader(handle, NULL) == r)
    r->used = 0;
  pthread_mutex_unlock(&mLock);
  return ZR_OK;
}
