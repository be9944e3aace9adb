/* A stand-in for the Windows COM runtime's CoCreateInstance and for the native Notifier component
   (CLSID B459739A-665D-4AA5-A071-46371E77AAFD), so that Interop.SlidebarNotifierLib runs under
   Mono, which loads "ole32.dll" as libole32.so. Each method of INotifier raises the event of its
   DispId, with its arguments, on every sink advised on the _INotifierEvents connection point. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;
typedef struct Com { void **vtbl; } Com;

#define S_OK 0
#define E_NOTIMPL ((HRESULT) 0x80004001)
#define E_NOINTERFACE ((HRESULT) 0x80004002)
#define REGDB_E_CLASSNOTREG ((HRESULT) 0x80040154)
#define CONNECT_E_NOCONNECTION ((HRESULT) 0x80040200)
#define SAME(x, y) (memcmp((x), (y), sizeof(GUID)) == 0)
#define QUERY(o, iid, out) ((HRESULT (*)(Com *, const GUID *, void **)) (o)->vtbl[0])((o), (iid), (out))
#define ADDREF(o) ((uint32_t (*)(Com *)) (o)->vtbl[1])(o)
#define RELEASE(o) ((uint32_t (*)(Com *)) (o)->vtbl[2])(o)

static const GUID IID_IUnknown = { 0, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID CLSID_Notifier = { 0xB459739A, 0x665D, 0x4AA5, { 0xA0, 0x71, 0x46, 0x37, 0x1E, 0x77, 0xAA, 0xFD } };
static const GUID IID_INotifier = { 0xF73F1315, 0xA67F, 0x46A2, { 0x94, 0x2E, 0x9A, 0x6F, 0x99, 0x6F, 0x80, 0x7A } };
static const GUID IID_IConnectionPointContainer = { 0xB196B284, 0xBAB4, 0x101A, { 0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07 } };
static const GUID IID_IConnectionPoint = { 0xB196B286, 0xBAB4, 0x101A, { 0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07 } };
static const GUID IID__INotifierEvents = { 0x924ACB0C, 0x34D5, 0x4F6C, { 0x9C, 0xCA, 0x66, 0x80, 0x7C, 0xBF, 0xE1, 0x5D } };

typedef struct Sink { Com *sink; uint32_t cookie; struct Sink *next; } Sink;

/* One object seen through three interfaces, each a vtable pointer with its way back to the whole,
   so that one reference count serves the component and its connection point. */
typedef struct Notifier Notifier;
typedef struct Face { void **vtbl; Notifier *owner; } Face;
struct Notifier { Face notifier, container, point; uint32_t refs, cookies; Sink *sinks; };

static uint32_t AddRef(Face *self)
{
  return __atomic_add_fetch(&self->owner->refs, 1, __ATOMIC_SEQ_CST);
}

static uint32_t Release(Face *self)
{
  Notifier *n = self->owner;
  uint32_t refs = __atomic_sub_fetch(&n->refs, 1, __ATOMIC_SEQ_CST);
  if (refs == 0) {
    /* Sinks still advised are dropped unreleased: when Mono unloads a domain it frees its sink
       wrappers before it finalizes the component. */
    while (n->sinks) {
      Sink *s = n->sinks;
      n->sinks = s->next;
      free(s);
    }
    free(n);
  }
  return refs;
}

static HRESULT QueryInterface(Face *self, const GUID *iid, void **out)
{
  Notifier *n = self->owner;
  if (SAME(iid, &IID_IUnknown) || SAME(iid, &IID_INotifier))
    *out = &n->notifier;
  else if (SAME(iid, &IID_IConnectionPointContainer))
    *out = &n->container;
  else if (SAME(iid, &IID_IConnectionPoint))
    *out = &n->point;
  else {
    *out = NULL;
    return E_NOINTERFACE;
  }
  AddRef(self);
  return S_OK;
}

static HRESULT NotImplemented(void)
{
  return E_NOTIMPL;
}

/* Mono's wrapper for a managed sink lays the dispinterface's methods out after IDispatch's four. */
static HRESULT Raise(Face *self, int slot, int a, int b, int c)
{
  for (Sink *s = self->owner->sinks; s; s = s->next) {
    Com *events;
    if (QUERY(s->sink, &IID__INotifierEvents, (void **) &events) != S_OK)
      continue;
    if (slot == 7)
      ((HRESULT (*)(Com *, int, int)) events->vtbl[slot])(events, a, b);
    else
      ((HRESULT (*)(Com *, int, int, int)) events->vtbl[slot])(events, a, b, c);
    RELEASE(events);
  }
  return S_OK;
}

static HRESULT NotifyMessageMethod(Face *self, int nType, int vParam)
{
  return Raise(self, 7, nType, vParam, 0);
}

static HRESULT NotifyGeneralMessage(Face *self, int wParam, int lParam, int vParam)
{
  return Raise(self, 8, wParam, lParam, vParam);
}

static HRESULT NotifyGeneralMessageT(Face *self, int wParam, int lParam, int vParam)
{
  return Raise(self, 9, wParam, lParam, vParam);
}

static HRESULT FindConnectionPoint(Face *self, const GUID *iid, Face **point)
{
  if (!SAME(iid, &IID__INotifierEvents)) {
    *point = NULL;
    return CONNECT_E_NOCONNECTION;
  }
  *point = &self->owner->point;
  AddRef(self);
  return S_OK;
}

static HRESULT Advise(Face *self, Com *sink, uint32_t *cookie)
{
  Sink **end = &self->owner->sinks;
  while (*end)
    end = &(*end)->next;
  *end = malloc(sizeof(Sink));
  ADDREF(sink);
  **end = (Sink) { sink, *cookie = ++self->owner->cookies, NULL };
  return S_OK;
}

static HRESULT Unadvise(Face *self, uint32_t cookie)
{
  for (Sink **at = &self->owner->sinks; *at; at = &(*at)->next)
    if ((*at)->cookie == cookie) {
      Sink *s = *at;
      *at = s->next;
      RELEASE(s->sink);
      free(s);
      return S_OK;
    }
  return CONNECT_E_NOCONNECTION;
}

/* INotifier is dual: IUnknown's three slots, IDispatch's four, then its own methods. */
static void *notifier_vtbl[] = { QueryInterface, AddRef, Release, NotImplemented, NotImplemented,
  NotImplemented, NotImplemented, NotifyMessageMethod, NotifyGeneralMessage, NotifyGeneralMessageT };
static void *container_vtbl[] = { QueryInterface, AddRef, Release, NotImplemented, FindConnectionPoint };
static void *point_vtbl[] = { QueryInterface, AddRef, Release, NotImplemented, NotImplemented, Advise,
  Unadvise, NotImplemented };

HRESULT CoCreateInstance(const GUID *clsid, Com *outer, uint32_t context, const GUID *iid, void **out)
{
  *out = NULL;
  if (!SAME(clsid, &CLSID_Notifier))
    return REGDB_E_CLASSNOTREG;
  Notifier *n = calloc(1, sizeof(Notifier));
  n->notifier = (Face) { notifier_vtbl, n };
  n->container = (Face) { container_vtbl, n };
  n->point = (Face) { point_vtbl, n };
  HRESULT hr = QueryInterface(&n->notifier, iid, out);
  if (hr != S_OK)
    free(n);
  return hr;
}
