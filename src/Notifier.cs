namespace SlidebarNotifierLib
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  
  
  /// <summary>
  /// The events of the coclass. A handler added to one of them reaches the component through the
  /// provider that the ComEventInterface attribute names.
  /// </summary>
  [ComVisible(false)]
  [ComEventInterface(typeof(_INotifierEvents), typeof(_INotifierEvents_EventProvider))]
  public interface _INotifierEvents_Event
  {
    event _INotifierEvents_NotifyMessageEventEventHandler NotifyMessageEvent;
    
    event _INotifierEvents_NotifyGeneralMessageEventEventHandler NotifyGeneralMessageEvent;
    
    event _INotifierEvents_NotifyGeneralMessageTEventEventHandler NotifyGeneralMessageTEvent;
  }
  
  /// <summary>
  /// What a caller writes new Notifier() on; the CoClass attribute makes that a NotifierClass.
  /// </summary>
  [ComImport()]
  [Guid("F73F1315-A67F-46A2-942E-9A6F996F807A")]
  [CoClass(typeof(NotifierClass))]
  public interface Notifier : INotifier, _INotifierEvents_Event
  {
  }
  
  public partial class NotifierClass
  {
    [method: MethodImpl(MethodImplOptions.InternalCall)]
    virtual public extern event _INotifierEvents_NotifyMessageEventEventHandler NotifyMessageEvent;
    
    [method: MethodImpl(MethodImplOptions.InternalCall)]
    virtual public extern event _INotifierEvents_NotifyGeneralMessageEventEventHandler NotifyGeneralMessageEvent;
    
    [method: MethodImpl(MethodImplOptions.InternalCall)]
    virtual public extern event _INotifierEvents_NotifyGeneralMessageTEventEventHandler NotifyGeneralMessageTEvent;
  }
  
  internal sealed partial class _INotifierEvents_EventProvider
  {
    
    /// <summary>
    /// Unadvises every listed helper and releases the connection point, if one is held.
    /// </summary>
    public void Finalize()
    {
      System.Threading.Monitor.Enter(this);
      try
      {
        if ((m_ConnectionPoint != null))
        {
          int count = m_aEventSinkHelpers.Count;
          for (int i = 0; (i < count); i = (i + 1))
          {
            _INotifierEvents_SinkHelper eventSinkHelper = ((_INotifierEvents_SinkHelper)(m_aEventSinkHelpers[i]));
            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
          }
          Marshal.ReleaseComObject(m_ConnectionPoint);
        }
      }
      finally
      {
        System.Threading.Monitor.Exit(this);
      }
    }
  }
}
