/*
 * Declares COM interfaces through which managed code can subscribe to property changes of a UI
 * data source. A caller passes a sink implementing IVsUIDataSourcePropertyChangeEvents to
 * AdvisePropertyChangeEvents, keeps the returned cookie, and later hands that cookie to
 * UnadvisePropertyChangeEvents. The source reports each change through OnPropertyChanged, wrapping
 * the old and new values as IVsUIObject, whose value is read with get_Data. TypeIdentifier lets
 * these declarations stand in for interfaces with the same GUIDs declared elsewhere.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

/// <summary>
/// Visual Studio Interop UI Interface references (in absense of Microsoft.VisualStudio.Shell.Interop.9.0.dll)
/// </summary>
namespace Microsoft.VisualStudio.Shell.Interop
{
  /// <summary>
  /// With PreserveSig the HRESULT comes back as an int instead of an exception, so callers must
  /// check it before using the out value, as DataSourceSink does against zero.
  /// </summary>
  [Guid("86FD1A37-A8C2-41DF-98FA-086D79BFD33E"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
  public interface IVsUIObject
  {
    [PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    int get_Data([MarshalAs(UnmanagedType.Struct)] out object pVar);
  }
  /// <summary>
  /// Within a ComImport interface, declaration order fixes the vtable slots, so reordering these
  /// members changes which native method each call reaches.
  /// </summary>
  [Guid("8D11DD44-7EF2-4C7A-B188-7DA136657F68"), ComImport, TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IVsUIDataSource : IVsUISimpleDataSource
  {
    /// <summary>
    /// The cookie written here is the only handle UnadvisePropertyChangeEvents accepts for removing
    /// this sink.
    /// </summary>
    [PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    int AdvisePropertyChangeEvents([MarshalAs(UnmanagedType.Interface), In] IVsUIDataSourcePropertyChangeEvents pAdvise, out uint pCookie);
    [PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    int UnadvisePropertyChangeEvents([In] uint cookie);
  }
  [Guid("515953AC-99C6-4F1B-8645-636A57E4B1E2"), TypeIdentifier, ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IVsUIEventSink
  {
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), PreserveSig]
    int Disconnect([MarshalAs(UnmanagedType.Interface), In] IVsUISimpleDataSource pSource);
  }
  [Guid("110596DC-7A19-4E04-9106-1DB0580F77E9"), ComImport, TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IVsUISimpleDataSource
  {
    /// <summary>
    /// The verb goes out as a wide string, and the in and out values travel as VARIANTs.
    /// </summary>
    [PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    int Invoke([MarshalAs(UnmanagedType.LPWStr), In] string verb, [MarshalAs(UnmanagedType.Struct), In] object pvaIn, [MarshalAs(UnmanagedType.Struct)] out object pvaOut);
    [PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    int EnumVerbs([MarshalAs(UnmanagedType.Interface)] out object ppEnum);
    [PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    int Close();
  }
  /// <summary>
  /// Sink for property changes of a data source; Disconnect is redeclared from IVsUIEventSink, as
  /// the interop assembly does.
  /// </summary>
  [Guid("EC495559-B090-435E-8D7E-3D95286A9BE8"), ComImport, TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IVsUIDataSourcePropertyChangeEvents : IVsUIEventSink
  {
    /// <summary>
    /// Marked new so a single public method in an implementing class satisfies both this and the
    /// inherited declaration.
    /// </summary>
    [PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    new int Disconnect([MarshalAs(UnmanagedType.Interface), In] IVsUISimpleDataSource pSource);
    [PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    int OnPropertyChanged([MarshalAs(UnmanagedType.Interface), In] IVsUIDataSource pDataSource, [MarshalAs(UnmanagedType.LPWStr), In] string prop, [MarshalAs(UnmanagedType.Interface), In] IVsUIObject pVarOld, [MarshalAs(UnmanagedType.Interface), In] IVsUIObject pVarNew);
  }
}
