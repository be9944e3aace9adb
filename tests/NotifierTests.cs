/*
 * Tests that create the event provider named by the ComEventInterface attribute, attach handlers
 * that append text to a shared list, call the component's three methods with fixed numbers and
 * compare the list with the expected text. xUnit builds a new instance of the class for each test,
 * so every test starts with an empty list, a new component and a new provider.
 */
namespace SlidebarNotifierLib.Tests
{
  using System;
  using System.Collections.Generic;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using Xunit;
  
  
  /// <summary>
  /// Runs the component's jobs through the provider that the ComEventInterface attribute names, as
  /// the runtime on Windows creates it when a caller adds a handler to the component's event.
  /// </summary>
  public class NotifierTests
  {
    
    /// <summary>
    /// Handlers append in the order events are raised, so the assertions compare ordered arrays.
    /// </summary>
    private readonly List<string> heard = new List<string>();
    
    private readonly Notifier notifier = new Notifier();
    
    private readonly _INotifierEvents_Event provider;
    
    private readonly _INotifierEvents_NotifyMessageEventEventHandler message;
    
    private readonly _INotifierEvents_NotifyGeneralMessageEventEventHandler general;
    
    private readonly _INotifierEvents_NotifyGeneralMessageTEventEventHandler generalT;
    
    public NotifierTests()
    {
      provider = ((_INotifierEvents_Event)(CreateProvider(notifier)));
      message = (nType, vParam) => heard.Add("message " + nType + " " + vParam);
      general = (wParam, lParam, vParam) => heard.Add("general " + wParam + " " + lParam + " " + vParam);
      generalT = (wParam, lParam, vParam) => heard.Add("generalT " + wParam + " " + lParam + " " + vParam);
    }
    
    private static object CreateProvider(object container)
    {
      ComEventInterfaceAttribute events = ((ComEventInterfaceAttribute)(Attribute.GetCustomAttribute(typeof(_INotifierEvents_Event), typeof(ComEventInterfaceAttribute))));
      // The container goes to the provider's constructor, and Activator wraps any exception that
      // constructor throws in a TargetInvocationException.
      return Activator.CreateInstance(events.EventProvider, container);
    }
    
    private void SendAll()
    {
      // Fixed arguments make the expected text predictable: (1, 2) here should yield "message 1
      // 2".
      notifier.NotifyMessageMethod(1, 2);
      notifier.NotifyGeneralMessage(3, 4, 5);
      notifier.NotifyGeneralMessageT(6, 7, 8);
    }
    
    [Fact]
    public void NewNotifierCreatesTheComComponent()
    {
      Assert.True(Marshal.IsComObject(notifier));
      Assert.IsType<NotifierClass>(notifier);
    }
    
    [Fact]
    public void EachMethodRaisesItsEventWithItsArguments()
    {
      provider.NotifyMessageEvent += message;
      provider.NotifyGeneralMessageEvent += general;
      provider.NotifyGeneralMessageTEvent += generalT;
      SendAll();
      Assert.Equal(new[] { "message 1 2", "general 3 4 5", "generalT 6 7 8" }, heard);
    }
    
    [Fact]
    public void AHandlerHearsOnlyItsOwnEventAndTwoHandlersBothHear()
    {
      provider.NotifyGeneralMessageEvent += general;
      // The second handler records only vParam, so the call with (3, 4, 5) adds "second 5" after
      // "general 3 4 5".
      provider.NotifyGeneralMessageEvent += (wParam, lParam, vParam) => heard.Add("second " + vParam);
      SendAll();
      Assert.Equal(new[] { "general 3 4 5", "second 5" }, heard);
    }
    
    [Fact]
    public void ARemovedHandlerHearsNothingAndALaterAddStartsOver()
    {
      provider.NotifyMessageEvent += message;
      provider.NotifyGeneralMessageTEvent += generalT;
      provider.NotifyMessageEvent -= message;
      // Only generalT is attached here, so this call adds "generalT 6 7 8"; the next call adds
      // nothing, and the third adds only "message 1 2".
      SendAll();
      provider.NotifyGeneralMessageTEvent -= generalT;
      SendAll();
      provider.NotifyMessageEvent += message;
      SendAll();
      Assert.Equal(new[] { "generalT 6 7 8", "message 1 2" }, heard);
    }
    
    [Fact]
    public void DisposeUnadvisesEveryHandler()
    {
      provider.NotifyMessageEvent += message;
      provider.NotifyGeneralMessageEvent += general;
      ((IDisposable)(provider)).Dispose();
      SendAll();
      Assert.Empty(heard);
    }
    
    [Fact]
    public void RemovesFollowTheAdds()
    {
      // A remove before any add does nothing.
      provider.NotifyGeneralMessageEvent -= general;
      // A handler added twice needs two removes.
      provider.NotifyGeneralMessageEvent += general;
      provider.NotifyGeneralMessageEvent += general;
      provider.NotifyGeneralMessageEvent -= general;
      // One of the two adds is still in place, so this call records "general 3 4 5" once, and the
      // call after the second remove records nothing.
      SendAll();
      provider.NotifyGeneralMessageEvent -= general;
      SendAll();
      Assert.Equal(new[] { "general 3 4 5" }, heard);
    }
    
    [Fact]
    public void TheProviderNeedsAConnectionPointContainer()
    {
      // A plain object is passed as the container, and the test expects the provider's constructor
      // to fail with an InvalidCastException.
      TargetInvocationException thrown = Assert.Throws<TargetInvocationException>(() => CreateProvider(new object()));
      Assert.IsType<InvalidCastException>(thrown.InnerException);
    }
  }
}
