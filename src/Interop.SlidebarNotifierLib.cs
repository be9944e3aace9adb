/*
 * Exposes a COM notifier object to .NET and turns its outgoing callbacks into .NET events.
 * Outgoing calls go through the INotifier methods on NotifierClass, which are forwarded to the COM
 * object by DispId. Incoming events go through _INotifierEvents_EventProvider. The first
 * subscription looks up a connection point on the container, and every add registers a new
 * _INotifierEvents_SinkHelper with Advise and keeps it in a list. The COM source then calls the
 * sink's _INotifierEvents methods, which invoke the subscribed delegate. Removing the last sink
 * unadvises it and releases the connection point, so a later add starts over.
 */
namespace SlidebarNotifierLib
{
  using System;
  using System.Collections;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Runtime.InteropServices.ComTypes;
  
  
  /// <summary>
  /// Receives the callbacks of one Advise registration. Each instance carries only the delegate of
  /// the event it was created for, and the other two stay null.
  /// </summary>
  [ClassInterface(ClassInterfaceType.None)]
  [TypeLibType(TypeLibTypeFlags.FHidden)]
  public sealed class _INotifierEvents_SinkHelper : _INotifierEvents
  {
    
    public _INotifierEvents_NotifyMessageEventEventHandler m_NotifyMessageEventDelegate;
    
    public _INotifierEvents_NotifyGeneralMessageEventEventHandler m_NotifyGeneralMessageEventDelegate;
    
    public _INotifierEvents_NotifyGeneralMessageTEventEventHandler m_NotifyGeneralMessageTEventDelegate;
    
    /// <summary>
    /// Connection cookie returned by Advise and later passed to Unadvise. It stays 0 until the
    /// provider advises this sink.
    /// </summary>
    public int m_dwCookie;
    
    /// <summary>
    /// A callback for an event this sink was not created for finds a null delegate and returns
    /// without doing anything.
    /// </summary>
    public void NotifyMessageEvent(int nType, int vParam)
    {
      if ((m_NotifyMessageEventDelegate != null))
      {
        m_NotifyMessageEventDelegate(nType, vParam);
        return;
      }
    }
    
    public void NotifyGeneralMessageEvent(int wParam, int lParam, int vParam)
    {
      if ((m_NotifyGeneralMessageEventDelegate != null))
      {
        m_NotifyGeneralMessageEventDelegate(wParam, lParam, vParam);
        return;
      }
    }
    
    public void NotifyGeneralMessageTEvent(int wParam, int lParam, int vParam)
    {
      if ((m_NotifyGeneralMessageTEventDelegate != null))
      {
        m_NotifyGeneralMessageTEventDelegate(wParam, lParam, vParam);
        return;
      }
    }
    
    internal _INotifierEvents_SinkHelper()
    {
      m_dwCookie = 0;
      m_NotifyMessageEventDelegate = null;
      m_NotifyGeneralMessageEventDelegate = null;
      m_NotifyGeneralMessageTEventDelegate = null;
    }
  }
  
  internal sealed partial class _INotifierEvents_EventProvider : _INotifierEvents_Event, IDisposable
  {
    
    /// <summary>
    /// Source object cast from the constructor argument. Init uses it to find the connection point
    /// again each time the list has been emptied.
    /// </summary>
    private IConnectionPointContainer m_ConnectionPointContainer;
    
    /// <summary>
    /// One entry per successful add, across all three events. It is null before the first add and
    /// after the last matching remove.
    /// </summary>
    private ArrayList m_aEventSinkHelpers;
    
    private IConnectionPoint m_ConnectionPoint;
    
    /// <summary>
    /// Called lazily under the lock by whichever add finds no connection point. The byte array
    /// builds the interface ID passed to FindConnectionPoint.
    /// </summary>
    private void Init()
    {
      System.Guid g = new System.Guid(new byte[] {
                  12,
                  203,
                  74,
                  146,
                  213,
                  52,
                  108,
                  79,
                  156,
                  202,
                  102,
                  128,
                  124,
                  191,
                  225,
                  93});
      m_ConnectionPointContainer.FindConnectionPoint(ref g, out m_ConnectionPoint);
      m_aEventSinkHelpers = new ArrayList();
    }
    
    public event _INotifierEvents_NotifyMessageEventEventHandler NotifyMessageEvent
    {
      add
      {
        // Locks on the provider instance, so adds and removes for all three events are serialized
        // against each other and against Init.
        System.Threading.Monitor.Enter(this);
        try
        {
          if ((m_ConnectionPoint == null))
          {
            this.Init();
          }
          _INotifierEvents_SinkHelper eventSinkHelper = new _INotifierEvents_SinkHelper();
          // Advise runs before the delegate is stored and before the sink is listed. If Advise
          // throws, the sink is dropped and the list is left unchanged.
          m_ConnectionPoint.Advise(eventSinkHelper, out eventSinkHelper.m_dwCookie);
          eventSinkHelper.m_NotifyMessageEventDelegate = value;
          m_aEventSinkHelpers.Add(eventSinkHelper);
        }
        finally
        {
          System.Threading.Monitor.Exit(this);
        }
      }
      remove
      {
        System.Threading.Monitor.Enter(this);
        try
        {
          // A remove before any add, or after the last sink was released, finds a null list and
          // does nothing.
          if ((m_aEventSinkHelpers != null))
          {
            // The count is taken before RemoveAt. After the removal, count > 1 therefore means
            // other sinks remain attached to the connection point.
            int count = m_aEventSinkHelpers.Count;
            for (int i = 0; (i < count); i = (i + 1))
            {
              _INotifierEvents_SinkHelper eventSinkHelper = ((_INotifierEvents_SinkHelper)(m_aEventSinkHelpers[i]));
              // Only the first sink whose delegate equals the one passed in is removed. A handler
              // added twice needs two removes, and a handler never added matches nothing.
              if (((eventSinkHelper.m_NotifyMessageEventDelegate != null)
                          && eventSinkHelper.m_NotifyMessageEventDelegate.Equals(value)))
              {
                m_aEventSinkHelpers.RemoveAt(i);
                m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                if ((count > 1))
                {
                  break;
                }
                // This sink was the last one. The connection point is released and both fields are
                // nulled, so the next add calls Init again.
                Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
                break;
              }
            }
          }
        }
        finally
        {
          System.Threading.Monitor.Exit(this);
        }
      }
    }
    
    public event _INotifierEvents_NotifyGeneralMessageEventEventHandler NotifyGeneralMessageEvent
    {
      add
      {
        System.Threading.Monitor.Enter(this);
        try
        {
          if ((m_ConnectionPoint == null))
          {
            this.Init();
          }
          _INotifierEvents_SinkHelper eventSinkHelper = new _INotifierEvents_SinkHelper();
          // Same sequence as NotifyMessageEvent: advise a fresh sink, then store the
          // general-message delegate on it.
          m_ConnectionPoint.Advise(eventSinkHelper, out eventSinkHelper.m_dwCookie);
          eventSinkHelper.m_NotifyGeneralMessageEventDelegate = value;
          m_aEventSinkHelpers.Add(eventSinkHelper);
        }
        finally
        {
          System.Threading.Monitor.Exit(this);
        }
      }
      remove
      {
        System.Threading.Monitor.Enter(this);
        try
        {
          if ((m_aEventSinkHelpers != null))
          {
            int count = m_aEventSinkHelpers.Count;
            for (int i = 0; (i < count); i = (i + 1))
            {
              _INotifierEvents_SinkHelper eventSinkHelper = ((_INotifierEvents_SinkHelper)(m_aEventSinkHelpers[i]));
              // Only sinks created by this event's add have this delegate set, so sinks for the
              // other two events never match here.
              if (((eventSinkHelper.m_NotifyGeneralMessageEventDelegate != null)
                          && eventSinkHelper.m_NotifyGeneralMessageEventDelegate.Equals(value)))
              {
                m_aEventSinkHelpers.RemoveAt(i);
                m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                if ((count > 1))
                {
                  break;
                }
                Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
                break;
              }
            }
          }
        }
        finally
        {
          System.Threading.Monitor.Exit(this);
        }
      }
    }
    
    public event _INotifierEvents_NotifyGeneralMessageTEventEventHandler NotifyGeneralMessageTEvent
    {
      add
      {
        System.Threading.Monitor.Enter(this);
        try
        {
          if ((m_ConnectionPoint == null))
          {
            this.Init();
          }
          _INotifierEvents_SinkHelper eventSinkHelper = new _INotifierEvents_SinkHelper();
          // Each subscription gets its own Advise. Three handlers on this event mean three cookies
          // and three callbacks from the source per event.
          m_ConnectionPoint.Advise(eventSinkHelper, out eventSinkHelper.m_dwCookie);
          eventSinkHelper.m_NotifyGeneralMessageTEventDelegate = value;
          m_aEventSinkHelpers.Add(eventSinkHelper);
        }
        finally
        {
          System.Threading.Monitor.Exit(this);
        }
      }
      remove
      {
        System.Threading.Monitor.Enter(this);
        try
        {
          if ((m_aEventSinkHelpers != null))
          {
            int count = m_aEventSinkHelpers.Count;
            for (int i = 0; (i < count); i = (i + 1))
            {
              _INotifierEvents_SinkHelper eventSinkHelper = ((_INotifierEvents_SinkHelper)(m_aEventSinkHelpers[i]));
              if (((eventSinkHelper.m_NotifyGeneralMessageTEventDelegate != null)
                          && eventSinkHelper.m_NotifyGeneralMessageTEventDelegate.Equals(value)))
              {
                m_aEventSinkHelpers.RemoveAt(i);
                m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                // When count is 1, the shared connection point is released here even though it
                // serves all three events, because only one sink was left in the list.
                if ((count > 1))
                {
                  break;
                }
                Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
                break;
              }
            }
          }
        }
        finally
        {
          System.Threading.Monitor.Exit(this);
        }
      }
    }
    
    /// <summary>
    /// The container must implement IConnectionPointContainer, or the cast throws. Nothing is
    /// looked up until the first add.
    /// </summary>
    public _INotifierEvents_EventProvider(object container)
    {
      this.m_ConnectionPointContainer = ((IConnectionPointContainer)(container));
    }
    
    public void  Dispose()
    {
      Finalize();
      System.GC.SuppressFinalize(this);
    }
  }
  
  /// <summary>
  /// Dual interface. Calls can be bound through the vtable or through IDispatch using the DispIds
  /// below.
  /// </summary>
  [ComImport()]
  [Guid("F73F1315-A67F-46A2-942E-9A6F996F807A")]
  [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
  public interface INotifier
  {
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1)]
    void NotifyMessageMethod([In()] int nType, [In()] int vParam);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(2)]
    void NotifyGeneralMessage([In()] int wParam, [In()] int lParam, [In()] int vParam);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(3)]
    void NotifyGeneralMessageT([In()] int wParam, [In()] int lParam, [In()] int vParam);
  }
  
  [ComImport()]
  [Guid("B459739A-665D-4AA5-A071-46371E77AAFD")]
  [TypeLibType(TypeLibTypeFlags.FCanCreate)]
  [ClassInterface(ClassInterfaceType.None)]
  [ComSourceInterfaces("SlidebarNotifierLib._INotifierEvents\0\0")]
  public partial class NotifierClass : INotifier, Notifier, _INotifierEvents_Event
  {
    /// <summary>
    /// Marked extern with InternalCall inside a ComImport class, so the runtime sends the call to
    /// the underlying COM object with no managed body.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1)]
    virtual public extern void NotifyMessageMethod([In()] int nType, [In()] int vParam);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(2)]
    virtual public extern void NotifyGeneralMessage([In()] int wParam, [In()] int lParam, [In()] int vParam);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(3)]
    virtual public extern void NotifyGeneralMessageT([In()] int wParam, [In()] int lParam, [In()] int vParam);
  }
  
  /// <summary>
  /// Dispatch-only event interface. The source calls these members through IDispatch::Invoke by
  /// DispId, so the DispIds must match the source's numbering.
  /// </summary>
  [ComImport()]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [TypeLibType(TypeLibTypeFlags.FDispatchable)]
  [Guid("924ACB0C-34D5-4F6C-9CCA-66807CBFE15D")]
  public interface _INotifierEvents
  {
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1)]
    void NotifyMessageEvent([In()] int nType, [In()] int vParam);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(2)]
    void NotifyGeneralMessageEvent([In()] int wParam, [In()] int lParam, [In()] int vParam);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(3)]
    void NotifyGeneralMessageTEvent([In()] int wParam, [In()] int lParam, [In()] int vParam);
  }
  
  /// <summary>
  /// Not exposed to COM. These delegates are only the managed-side signatures that the sink helper
  /// stores and invokes.
  /// </summary>
  [ComVisible(false)]
  public delegate void _INotifierEvents_NotifyGeneralMessageEventEventHandler([In()] int wParam, [In()] int lParam, [In()] int vParam);
  
  [ComVisible(false)]
  public delegate void _INotifierEvents_NotifyGeneralMessageTEventEventHandler([In()] int wParam, [In()] int lParam, [In()] int vParam);
  
  [ComVisible(false)]
  public delegate void _INotifierEvents_NotifyMessageEventEventHandler([In()] int nType, [In()] int vParam);
}
