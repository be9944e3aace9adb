namespace SlidebarNotifierLib.Example
{
  using System;
  using System.Runtime.InteropServices;
  
  
  /// <summary>
  /// Sends the three notifications with the numbers given on the command line, and prints the
  /// events they raise.
  /// </summary>
  public static class Program
  {
    
    public static void Main(string[] args)
    {
      int a = int.Parse(args[0]);
      int b = int.Parse(args[1]);
      int c = int.Parse(args[2]);
      Notifier notifier = new Notifier();
      // The runtime on Windows takes this step when a handler is added to the component's event;
      // Mono has none, so the provider named by the attribute is created here with the component.
      ComEventInterfaceAttribute events = ((ComEventInterfaceAttribute)(Attribute.GetCustomAttribute(typeof(_INotifierEvents_Event), typeof(ComEventInterfaceAttribute))));
      _INotifierEvents_Event provider = ((_INotifierEvents_Event)(Activator.CreateInstance(events.EventProvider, notifier)));
      _INotifierEvents_NotifyMessageEventEventHandler message = (nType, vParam) => Console.WriteLine("NotifyMessageEvent {0} {1}", nType, vParam);
      _INotifierEvents_NotifyGeneralMessageEventEventHandler general = (wParam, lParam, vParam) => Console.WriteLine("NotifyGeneralMessageEvent {0} {1} {2}", wParam, lParam, vParam);
      _INotifierEvents_NotifyGeneralMessageTEventEventHandler generalT = (wParam, lParam, vParam) => Console.WriteLine("NotifyGeneralMessageTEvent {0} {1} {2}", wParam, lParam, vParam);
      provider.NotifyMessageEvent += message;
      provider.NotifyGeneralMessageEvent += general;
      provider.NotifyGeneralMessageTEvent += generalT;
      notifier.NotifyMessageMethod(a, b);
      notifier.NotifyGeneralMessage(a, b, c);
      notifier.NotifyGeneralMessageT(a, b, c);
      provider.NotifyMessageEvent -= message;
      provider.NotifyGeneralMessageEvent -= general;
      provider.NotifyGeneralMessageTEvent -= generalT;
      ((IDisposable)(provider)).Dispose();
    }
  }
}
