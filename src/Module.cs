/*
 * Connects a native host to managed .NET code through one static partial class. The extern
 * declarations import host routines from hostapi. The managed methods hand WinForms controls, a
 * property proxy, event wrappers and AppDomain wrappers to native code as GCHandle values cast to
 * pointers, and later calls cast such a pointer back to reach the object. Assembly, type, class
 * and browse records live in native memory and are reached by pointer-sized slot offsets, with
 * slot 0 of assembly, type and browse records linking to the next record, so the code that reads,
 * copies and frees them must agree on one layout. Objects follow a create, use, release order: a
 * handle stays valid until its release call frees it and must not be used afterwards.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module
{
	/// <summary>
	/// Each extern here binds by name to an export of the native library hostapi, with PreserveSig
	/// so the native return value arrives unchanged. Pointer parameters pass raw addresses, so the
	/// caller owns the memory behind them and must keep it valid for the whole call.
	/// </summary>
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int colorIndexForName(sbyte* name);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* nameForVeeColorIndex(int colorIndex);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int* getStandardColorRgbs(int* count);
	/// <summary>
	/// The free routines store its result back into the field they just freed, as
	/// freeAssemblyInfoGuts and freeAssemblyTypeInfo do, so those fields end up holding whatever it
	/// returns.
	/// </summary>
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void* sc_free(void* memory);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte** getStandardColorNames(int* count);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void getRgbOfColorIndex(int colorIndex, int* red, int* green, int* blue);
	/// <summary>
	/// Return values marked U1 are read as a single byte. The bool parameters in these declarations
	/// carry no MarshalAs and so go out with the default four-byte marshaling.
	/// </summary>
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool getFontItalicFromFontIndex(int fontIndex);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool getFontBoldFromFontIndex(int fontIndex);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern short getFontSizeFromFontIndex(int fontIndex);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* getFontNameFromFontIndex(int fontIndex);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool ShowOldVeeFontDialog(int fontIndex, int defaultFontIndex, int* selectedFontIndex, bool option, bool readOnly, bool* changed);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* baseName(sbyte* path);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool isInstallPath(sbyte* path, sbyte option);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool ShowOldVeePictureDialog(sbyte* pictureName, sbyte pictureMode, short value, sbyte* caption, bool option, sbyte** newPictureName, sbyte* newPictureMode, bool readOnly);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool ShowOldVeeNumberFormatDialog(void* format, bool firstOption, bool secondOption, sbyte* prefix, sbyte* suffix, int precision, bool readOnly);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool ShowOldVeeNumberFormatRecordDialog(void* format, sbyte* caption, bool readOnly);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool ShowVeeXyScalesDialog(void* scales, sbyte* caption, bool readOnly);
	/// <summary>
	/// All property accessors take the property record and its receiver, but in different places:
	/// getters put the receiver second, setters put it last after the value, so the two families
	/// cannot share an argument order.
	/// </summary>
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void getPropertyValue2Int32s(_property* property, void* receiver, int* first, int* second);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void getPropertyValue2Real64s(_property* property, void* receiver, double* first, double* second);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern uint getPropertyValueSizeLocation(_property* property, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void getPropertyValueXyScales(_property* property, void* receiver, void** scales, sbyte** text);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void getPropertyValueNumberFormatRecord(_property* property, void* receiver, void** format, sbyte** text);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void getPropertyValueNumberFormat(_property* property, void* receiver, void** format, bool* firstOption, bool* secondOption, sbyte** prefix, sbyte** suffix, int* precision);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void getPropertyValuePicture(_property* property, void* receiver, sbyte** pictureName, sbyte* pictureMode, short* value, sbyte** text, bool* option);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int getDefaultPropertyValueFontIndex(_property* property, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int getPropertyValueFontIndex(_property* property, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int getPropertyValueColorIndex(_property* property, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* quoteStr(sbyte* text);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* getPropertyValueAnsiString(_property* property, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool getPropertyValueBoolean(_property* property, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern double getPropertyValueDouble(_property* property, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int getPropertyValueInt32(_property* property, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void repaintViewAndSetModified(void* view, _property* property);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void setCarrierDefaultExtent(void* carrier);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void setPropertyValueAnsiString(_property* property, sbyte* value, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* unQuoteStr(sbyte* text);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void setPropertyValueBoolean(_property* property, bool value, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void setPropertyValueDouble(_property* property, double value, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void setPropertyValueColorIndex(_property* property, int value, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int getDefaultPropertyValueColorIndex(_property* property, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void setPropertyValueInt32(_property* property, int value, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void setPropertyValueNoValue(_property* property, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void setPropertyValuePicture(_property* property, sbyte* pictureName, sbyte pictureMode, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void setPropertyValueFontIndex(_property* property, int value, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void setPropertyValue2Int32s(_property* property, int first, int second, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void setPropertyValue2Real64s(_property* property, double first, double second, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void setPropertyValueSizeLocation(_property* property, uint value, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte** getPropertyEnumValues(_property* property, void* receiver, int** values, int* count);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void getPropertyValueIdArray(_property* property, void* receiver, void*** ids, int* count);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern _property** propertiesForVeeObject(void* veeObject, int* count, int* categories);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void* getPropertyValueId(_property* property, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool getPropertyIsReadOnly(_property* property, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool getPropertyIsBrowsable(_property* property, void* receiver);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void* propertyReceiverForProperty(void* carrier, _property* property);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern _property** propertiesForVeeCarrier(void* carrier, int* count, int* categories);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void notifyFocusSetTo(void* view);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void WndHandleCreated(void* view, void* windowHandle);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void reportCaution(sbyte* message);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void addCautionInfo(sbyte* info);
	/// <summary>
	/// These names, like the C runtime and registry names below, resolve inside hostapi, because
	/// the DllImport names that library and not a system one; hostapi must export each of them.
	/// </summary>
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern uint GetCurrentThreadId();
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void SysFreeString(ushort* bstr);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* strAnsiFromBSTR(ushort* bstr);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int LoadTypeLib(ushort* fileName, ITypeLib** typeLib);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int LoadRegTypeLib(tagGUID* libraryId, ushort majorVersion, ushort minorVersion, uint localeId, ITypeLib** typeLib);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int CLSIDFromString(ushort* text, tagGUID* classId);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern ushort* strUnicodeFromAnsi(sbyte* text);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte fileExists(sbyte* fileName);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern ushort GetUserDefaultLangID();
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* sc_stristr(sbyte* text, sbyte* search);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int RegQueryValueExA(HKEY__* key, sbyte* valueName, uint* reserved, uint* type, byte* data, uint* dataSize);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* strcopy(sbyte* text);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int RegQueryValueA(HKEY__* key, sbyte* subKey, sbyte* value, int* valueSize);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern double atof(sbyte* text);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int atoi(sbyte* text);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int RegCloseKey(HKEY__* key);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int isdigit(int character);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int RegOpenKeyExA(HKEY__* key, sbyte* subKey, uint options, uint access, HKEY__** result);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int RegEnumKeyA(HKEY__* key, uint index, sbyte* name, uint nameSize);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern short strimatch(sbyte* first, sbyte* second);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* strtok(sbyte* text, sbyte* delimiters);
	/// <summary>
	/// createSymbolTableForAssembly and updateSymbolTablesForNamespacelessTypes drive this group. A
	/// table is created once per assembly record and filled with namespaces, and then types without
	/// a namespace are added to it or removed from it.
	/// </summary>
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void removeTypeSymbolFromAssemblySymbolTable(void* symbolTable, sbyte* typeName);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void addTypeSymbolToAssemblySymbolTable(void* symbolTable, sbyte* typeName, void* typeHandle);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* strrchr(sbyte* text, int character);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int _stricmp(sbyte* first, sbyte* second);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int stricmp(sbyte* first, sbyte* second);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void* sc_calloc(int count, int size);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void disableCautionCancel();
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void* sc_malloc(int size);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void reportError(short errorNumber);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void addErrorInfo(sbyte* info);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void addNamespaceSymbolToAssemblySymbolTable(void* symbolTable, sbyte* namespaceName);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void* createAssemblySymbolTable();
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void* freeId(void* id);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void* sc_memcpy(void* destination, void* source, int count);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* sc_strncpy(sbyte* destination, sbyte* source, int count);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* strchr(sbyte* text, int character);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* strconcat4(sbyte* first, sbyte* second, sbyte* third, sbyte* fourth);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int tolower(int character);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* prependStr(sbyte* text, sbyte* prefix);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void addInputToUF(void* userFunction, sbyte* name);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void addOutputToUF(void* userFunction, sbyte* name);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* strconcat(sbyte* first, sbyte* second);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* appendStr(sbyte* text, sbyte* suffix);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int VirtualFree(void* address, uint size, uint freeType);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int GetWindowTextA(HWND__* window, sbyte* text, int maxCount);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void* VirtualAlloc(void* address, uint size, uint allocationType, uint protection);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int GetWindowTextLengthA(HWND__* window);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int SendMessageA(HWND__* window, uint message, uint wParam, int lParam);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int MulDiv(int number, int numerator, int denominator);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int SetMapMode(HDC__* dc, int mode);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int GetMapMode(HDC__* dc);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int LPtoDP(HDC__* dc, tagPOINT* points, int count);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int GetDeviceCaps(HDC__* dc, int index);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern HWND__* SetFocus(HWND__* window);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern short GetKeyState(int virtualKey);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int PostMessageA(HWND__* window, uint message, uint wParam, int lParam);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int isVeeModalBehavior();
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void DoFullAcceptDotNet(void* model);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void StrDotNet(void* model, sbyte* text, int length);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void ClearModel(void* model);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern uint strlen(sbyte* text);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* strconcat5(sbyte* first, sbyte* second, sbyte* third, sbyte* fourth, sbyte* fifth);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* strconcat6(sbyte* first, sbyte* second, sbyte* third, sbyte* fourth, sbyte* fifth, sbyte* sixth);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* getReferencedAssemblyDisplayName(sbyte* assemblyName);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* strstr(sbyte* text, sbyte* search);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern tagASSEMBLYINFO* getReferencedAssemblyInfos();
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void unnamedNativeRoutine();
	/// <summary>
	/// dotNetEventDelete and DestroyEvent pass event sinks to this routine once their GCHandle has
	/// been released.
	/// </summary>
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void delete(void* memory);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* getNPortVariableName(void* port);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte* getCurrentFileName();
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int escapecode();
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern uint sehFilter(uint exceptionCode, _EXCEPTION_POINTERS* exceptionPointers, int option, int context);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void VariantInit(tagVARIANT* variant);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void* vdcFree(void* container);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void variantFromVDC(void* container, tagVARIANT* variant, int option, int flags);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte callDotNetEventHandlerUF(void* userFunction, sbyte* eventName, void* arguments, int count, int flags);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void vdcDotNetObjFromVDCComObj(void* container, sbyte* typeName);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void* vdcFromVariant(tagVARIANT* variant, int flags);
	/// <summary>
	/// The @ prefix lets the C# keyword new serve as the entry-point name.
	/// </summary>
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void* @new(uint size);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern int MessageBoxA(HWND__* owner, sbyte* text, sbyte* caption, uint type);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte isUserFunctionExecuting(void* userFunction);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void* getDotNetEventHandlerUF(void* context, sbyte* eventName);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte veeIsActiveXEnabled();
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern sbyte veeIsRunning();
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void reportErrorWithStr(short errorNumber, sbyte* text);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern void sc_strncpytobuf(sbyte* buffer, sbyte* source, int count);
	[DllImport("hostapi")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern tagASSEMBLYINFO* getAssemblyInfoFromDeclaredObjectType(void** typeHandle);

	/// <summary>
	/// Wraps the carrier in a VeePropertyProxy and keeps it reachable through a normal, unpinned
	/// GCHandle. The returned pointer is that handle and not the object's address, so native code
	/// has to turn it back into a GCHandle to reach the proxy, and the proxy cannot be collected
	/// until the handle is freed.
	/// </summary>
	public static void* CreateProxyClass(void* carrier) 
	{
		VeePropertyProxy proxy = new VeePropertyProxy(carrier);
		GCHandle gch = GCHandle.Alloc(proxy);
		IntPtr pInst = (IntPtr)gch;
		return (pInst.ToPointer());
	}

	/// <summary>
	/// Lets native code raise a managed System.Exception whose message is the ANSI text at message.
	/// The call never returns normally.
	/// </summary>
	public static void throwManagedException(sbyte* message) 
	{
		throw new Exception(new String(message));	
	}

	/// <summary>
	/// Builds the grid under the native parent and sizes it. Reading Handle then makes WinForms
	/// create the window if it does not exist yet, and that window handle goes out through
	/// pVeeRealWindowHandle. The return value is a GCHandle to the grid for later calls.
	/// GetDotNetWindowHandle also accepts it, because it casts to Control.
	/// </summary>
	public static void* CreatePropertyGrid(void** pVeeRealWindowHandle, void* parentWindowHandle, void* propGridHolderView, Int32 left, Int32 top, Int32 width, Int32 height)
	{
		DotNetPropertyGrid propertyGrid = new DotNetPropertyGrid(parentWindowHandle, propGridHolderView);
		propertyGrid.SetBounds(left, top, width, height);
		IntPtr windowHandle = propertyGrid.Handle;
		*pVeeRealWindowHandle = windowHandle.ToPointer();
		GCHandle gch = GCHandle.Alloc(propertyGrid);
		IntPtr pInst = (IntPtr)gch;
		return(pInst.ToPointer());
	}

	public static void SetDotNetPropGridBounds(void* aPropGrid, Int32 left, Int32 top, Int32 width, Int32 height)
	{
		// A null handle is ignored. Any exception, including a failed cast when the handle holds
		// some other object, is swallowed, so the caller gets no sign that the bounds did not
		// change.
		if (aPropGrid != null)
		{
			Object target ;
			IntPtr ptr  = IntPtr.Zero;
			ptr = new IntPtr(aPropGrid);
			
			GCHandle gch = (GCHandle)ptr;
			target = gch.Target ;
			try
			{
				((DotNetPropertyGrid)target).SetBounds(left, top, width, height);
			}
			catch(System.Exception)
			{
			}
		}
	}

	/// <summary>
	/// Forwards to ProcessStatsLogger's static setting, so all callers read and write one shared
	/// value.
	/// </summary>
	public static int ForceOutputEveryNIterations {
		get { return ProcessStatsLogger.ForceOutputEveryNIterations; }
		set { ProcessStatsLogger.ForceOutputEveryNIterations = value; }
	}

	/// <summary>
	/// Forwards in the same way to ProcessStatsLogger's shared interval setting.
	/// </summary>
	public static int ForceOutputOnInterval {
		get { return ProcessStatsLogger.ForceOutputOnInterval; }
		set { ProcessStatsLogger.ForceOutputOnInterval = value; }
	}

	/// <summary>
	/// Passes iter to the one-argument LogStats. LogProcessStatsEx also passes forceOutput.
	/// </summary>
	public static void LogProcessStats(int iter )
	{
		ProcessStatsLogger.LogStats(iter);
	}

	public static void LogProcessStatsEx(int iter, bool forceOutput)
	{
		ProcessStatsLogger.LogStats(iter, forceOutput);
	}

	/// <summary>
	/// A nonzero flag defers to CreateAppBaseDir. Otherwise the wrapper's first pointer slot is read
	/// as a null-terminated ANSI name.
	/// </summary>
	public static String GetWrapperName(Vee2NetWrapper* wrapper, SByte createAppBaseDir)
	{
		if (createAppBaseDir != 0)
		{
			return CreateAppBaseDir(wrapper);
		}
		// Slot 0 is the same name pointer that ReleaseWrapper frees with Marshal.FreeCoTaskMem, so
		// this read is only valid before ReleaseWrapper runs.
		return(new String(*(sbyte**)wrapper));
	}

	/// <summary>
	/// Creates, when it is not there yet, the application base folder of the wrapper's domain: a
	/// folder named after the wrapper in the system's temporary folder. Returns its full path.
	/// </summary>
	public static String CreateAppBaseDir(Vee2NetWrapper* wrapper)
	{
		// Directory.CreateDirectory returns an existing folder without error, so repeated calls
		// give the same path. For example, a wrapper named W1 maps to a W1 folder inside the
		// temporary folder every time.
		return(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), new String(*(sbyte**)wrapper))).FullName);
	}

	/// <summary>
	/// Builds a host symbol table holding every namespace string and stores it in slot 4 of the
	/// record, the slot that updateSymbolTablesForNamespacelessTypes later reads. A null record
	/// creates no table at all.
	/// </summary>
	public static void createSymbolTableForAssembly(tagASSEMBLYINFO* pAssemblyInfo, ArrayList namespaces)
	{
		if (pAssemblyInfo != null)
		{
			Int32 index;
			sbyte* ptr;
			void* symbolTable = createAssemblySymbolTable();
			
			for (index = 0; index < namespaces.Count; index++)
			{
				// Each name is copied onto the host heap only for its add call and is freed right
				// after it.
				ptr = MarshalAndCopyStringToAnsi((String)namespaces[index]);
				addNamespaceSymbolToAssemblySymbolTable(symbolTable, ptr);
				sc_free(ptr);
			}
			*(void**)((byte*)pAssemblyInfo + 4 * sizeof(void*)) = symbolTable;
		}
	}

	/// <summary>
	/// Walks the assembly records from pAssemblyHead through the next pointer in slot 0, and in
	/// each record walks the three type lists whose heads sit in slots 1, 2 and 3. A type whose
	/// name contains no dot is added to the record's symbol table when bSelect is nonzero, together
	/// with the pointer in its slot 2, and removed from it otherwise. The type name sits in slot 1
	/// of the type record. Every record reached needs a table in slot 4 before this runs.
	/// </summary>
	public static void updateSymbolTablesForNamespacelessTypes(tagASSEMBLYINFO* pAssemblyHead, SByte bSelect)
	{

		if (pAssemblyHead != null)
		{
			tagASSEMTYPEINFO* pTypeInfo;
			tagASSEMBLYINFO* assemblyHead = pAssemblyHead;

			do {
				Int32 typeIndex;

				// Indexes 0, 1 and 2 select slots 1, 2 and 3. The three branches differ only in
				// that offset.
				for (typeIndex = 0; typeIndex < 3; typeIndex++)
				{
					if (typeIndex == 0)
					{
						pTypeInfo = *(tagASSEMTYPEINFO**)((byte*)assemblyHead + sizeof(void*));
					}
					else if (typeIndex == 1)
					{
						pTypeInfo = *(tagASSEMTYPEINFO**)((byte*)assemblyHead + 2 * sizeof(void*));

					}
					else
					{
						pTypeInfo = *(tagASSEMTYPEINFO**)((byte*)assemblyHead + 3 * sizeof(void*));
					}
					if (pTypeInfo != null) {
						do
						{

							// Character 46 is the ASCII dot. For example, a type named Alpha has
							// no dot and is added or removed, while Ns.Alpha has one and is
							// skipped.
							if (strrchr(*(sbyte**)((byte*)pTypeInfo + sizeof(void*)), 46) == null)
							{
								if (bSelect != 0)
								{
									addTypeSymbolToAssemblySymbolTable(*(void**)((byte*)assemblyHead + 4 * sizeof(void*)), *(sbyte**)((byte*)pTypeInfo + sizeof(void*)), *(void**)((byte*)pTypeInfo + 2 * sizeof(void*)));
								}
								else
								{
									removeTypeSymbolFromAssemblySymbolTable(*(void**)((byte*)assemblyHead + 4 * sizeof(void*)), *(sbyte**)((byte*)pTypeInfo + sizeof(void*)));
								}
							}
							// Slot 0 of a type record links to the next type in the same list.
							pTypeInfo = *(tagASSEMTYPEINFO**)pTypeInfo;
						} while (pTypeInfo != null);
					}
	
				}

				// Slot 0 of an assembly record links to the next assembly, and a null link ends
				// the outer loop.
				assemblyHead = *(tagASSEMBLYINFO**)assemblyHead;
			}while (assemblyHead != null);
		}
	}

	/// <summary>
	/// Returns 1 at the first record whose unsigned count in slot 5 is above zero. It returns 0
	/// when no record has one, including for a null list.
	/// </summary>
	public static SByte isAnyAssemblyNamespacePresent(tagASSEMBLYINFO* pAssemblyInfo)
	{
		
		if (pAssemblyInfo != null)
		{
			do {

				if (*(uint*)((byte*)pAssemblyInfo + 5 * sizeof(void*)) > 0)
				{
					return 1;
				}
				pAssemblyInfo = *(tagASSEMBLYINFO**)pAssemblyInfo;
			} while (pAssemblyInfo != null);
		}
		return 0;
	}
	
	/// <summary>
	/// Compares the text in slot 12 of each pSrc record with slot 12 of pFind through stricmp, so
	/// letter case is ignored. Source records with a null slot 12 are skipped, and a null slot 12
	/// in pFind means no match. pFind is dereferenced as soon as a source record has slot 12 set,
	/// so it must not be null then.
	/// </summary>
	public static SByte isAssemblyPresent(tagASSEMBLYINFO* pSrc, tagASSEMBLYINFO* pFind)
	{
		sbyte* srceLocationPtr;
		sbyte* findLocationPtr;
		if (pSrc != null)
		{
			do 
			{
				srceLocationPtr = *(sbyte**)((byte*)pSrc + 12 * sizeof(void*));
				if (srceLocationPtr != null) 
				{
					findLocationPtr = *(sbyte**)((byte*)pFind + 12 * sizeof(void*));
					if (findLocationPtr != null && stricmp(srceLocationPtr, findLocationPtr) == 0)
					{
						return 1;
					}
				}
				pSrc = *(tagASSEMBLYINFO**)pSrc;
			} while (pSrc != null);
		}
		return 0;
	}

	/// <summary>
	/// Makes a new, unlinked record of 17 pointer slots plus a 12-byte trailer: 148 bytes with
	/// 8-byte pointers, 80 with 4-byte ones. It duplicates the seven strings in slots 10 to 16 with
	/// strcopy, so the copy owns its strings. From the trailer it copies the byte at offset 1, the
	/// ushorts at 2 and 4 and the int at 8. The link, the type lists, the symbol table and slot 5
	/// are not copied.
	/// </summary>
	public static tagASSEMBLYINFO* copyAssemblyInfo(tagASSEMBLYINFO* pAssemblyInfo)
	{
		if (pAssemblyInfo == null)
		{
			return null;
		}
		tagASSEMBLYINFO* ptr = (tagASSEMBLYINFO*)sc_calloc(1, 17 * sizeof(void*) + 12);
		*(sbyte**)((byte*)ptr + 10 * sizeof(void*)) = strcopy(*(sbyte**)((byte*)pAssemblyInfo + 10 * sizeof(void*)));
		*(sbyte**)((byte*)ptr + 11 * sizeof(void*)) = strcopy(*(sbyte**)((byte*)pAssemblyInfo + 11 * sizeof(void*)));
		*(sbyte**)((byte*)ptr + 12 * sizeof(void*)) = strcopy(*(sbyte**)((byte*)pAssemblyInfo + 12 * sizeof(void*)));
		*(sbyte**)((byte*)ptr + 13 * sizeof(void*)) = strcopy(*(sbyte**)((byte*)pAssemblyInfo + 13 * sizeof(void*)));
		*(sbyte**)((byte*)ptr + 14 * sizeof(void*)) = strcopy(*(sbyte**)((byte*)pAssemblyInfo + 14 * sizeof(void*)));
		*(sbyte**)((byte*)ptr + 15 * sizeof(void*)) = strcopy(*(sbyte**)((byte*)pAssemblyInfo + 15 * sizeof(void*)));
		*(sbyte**)((byte*)ptr + 16 * sizeof(void*)) = strcopy(*(sbyte**)((byte*)pAssemblyInfo + 16 * sizeof(void*)));
		*((byte*)ptr + 17 * sizeof(void*) + 1) = *((byte*)pAssemblyInfo + 17 * sizeof(void*) + 1);
		*(ushort*)((byte*)ptr + 17 * sizeof(void*) + 2) = *(ushort*)((byte*)pAssemblyInfo + 17 * sizeof(void*) + 2);
		*(ushort*)((byte*)ptr + 17 * sizeof(void*) + 4) = *(ushort*)((byte*)pAssemblyInfo + 17 * sizeof(void*) + 4);
		*(int*)((byte*)ptr + 17 * sizeof(void*) + 8) = *(int*)((byte*)pAssemblyInfo + 17 * sizeof(void*) + 8);
		return(ptr);

	}
	
	/// <summary>
	/// Builds an assembly record from a type-library record. The type library's string slots 6, 7,
	/// 8 and 9 become slots 10, 11, 13 and 14, and the two ushorts and the int that follow its slot
	/// 10 fill the trailer at offsets 2, 4 and 8. Slot 12 is never set, so isAssemblyPresent cannot
	/// match the result. Slot 11 comes straight from slot 7 and is not derived from a location.
	/// </summary>
	public static tagASSEMBLYINFO* copyTypeLibInfoToAssemblyInfo(tagTYPELIBINFO* pTLibInfo)
	{
		if (pTLibInfo == null)
		{
			return null;
		}
		tagASSEMBLYINFO* assemblyInfo = (tagASSEMBLYINFO*)sc_calloc(1, 17 * sizeof(void*) + 12);
		*(sbyte**)((byte*)assemblyInfo + 10 * sizeof(void*)) = strcopy(*(sbyte**)((byte*)pTLibInfo + 6 * sizeof(void*)));
		*(sbyte**)((byte*)assemblyInfo + 11 * sizeof(void*)) = strcopy(*(sbyte**)((byte*)pTLibInfo + 7 * sizeof(void*)));
		*(sbyte**)((byte*)assemblyInfo + 13 * sizeof(void*)) = strcopy(*(sbyte**)((byte*)pTLibInfo + 8 * sizeof(void*)));
		*(sbyte**)((byte*)assemblyInfo + 14 * sizeof(void*)) = strcopy(*(sbyte**)((byte*)pTLibInfo + 9 * sizeof(void*)));
		*(ushort*)((byte*)assemblyInfo + 17 * sizeof(void*) + 2) = *(ushort*)((byte*)pTLibInfo + 10 * sizeof(void*));
		*(ushort*)((byte*)assemblyInfo + 17 * sizeof(void*) + 4) = *(ushort*)((byte*)pTLibInfo + 10 * sizeof(void*) + 2);
		*(int*)((byte*)assemblyInfo + 17 * sizeof(void*) + 8) = *(int*)((byte*)pTLibInfo + 10 * sizeof(void*) + 4);
		return assemblyInfo;
	}

	/// <summary>
	/// Moves every record of the pSrce list into pDest unless pDest already holds one with the same
	/// name, compared without regard to case. Matched source records are freed. Unmatched ones are
	/// appended after the last record visited, so the pSrce list no longer exists afterwards. A null
	/// pDest leaves the pSrce list as it is.
	/// </summary>
	public static void mergeAssemblyInfo(tagASSEMBLYINFO* pDest, tagASSEMBLYINFO* pSrce)
	{
		if (pDest != null && pSrce != null)
		{
			tagASSEMBLYINFO* pAssyInfo = null;
			tagASSEMBLYINFO* pDestAssyInfo;
			do
			{
				Int32 match = 0;
				sbyte* srceNamePtr;
				sbyte* srceCommaPtr;
				sbyte* srceLocPtr;
				sbyte* destNamePtr;
				sbyte* destCommaPtr;
				sbyte* destLocPtr;

				// The inner loop rescans pDest from its head for each source record. When nothing
				// matches, it leaves pAssyInfo at the last record visited, which is the current
				// tail of pDest, including records appended in earlier rounds.
				pDestAssyInfo = pDest;
				if (pDest != null)
				{
					do
					{
						// A destination record with no name in slot 11 gets one from slot 12: the
						// text before its first comma, character 44 in ASCII. For example, with
						// slot 12 holding "Alpha, extra" the comma is 5 characters in, so 5
						// characters, Alpha, go into slot 11 through sc_strncpy. Text without a
						// comma leaves slot 11 null.
						if (*(sbyte**)((byte*)pDestAssyInfo + 11 * sizeof(void*)) == null)
						{
							destLocPtr = *(sbyte**)((byte*)pDestAssyInfo + 12 * sizeof(void*));
							if (destLocPtr != null)
							{
								destCommaPtr = strchr(destLocPtr, 44);
								if (destCommaPtr != null)
								{
									destLocPtr = *(sbyte**)((byte*)pDestAssyInfo + 12 * sizeof(void*));
									*(sbyte**)((byte*)pDestAssyInfo + 11 * sizeof(void*)) = sc_strncpy(*(sbyte**)((byte*)pDestAssyInfo + 11 * sizeof(void*)), destLocPtr, (Int32)(destCommaPtr - destLocPtr));
								}
							}
						}
						// The source record gets the same treatment. The step repeats for each
						// destination record but only acts while slot 11 is still null.
						if (*(sbyte**)((byte*)pSrce + 11 * sizeof(void*)) == null)
						{
							srceLocPtr = *(sbyte**)((byte*)pSrce + 12 * sizeof(void*));
							if (srceLocPtr != null)
							{
								srceCommaPtr = strchr(srceLocPtr, 44);
								if (srceCommaPtr != null)
								{
									srceLocPtr = *(sbyte**)((byte*)pSrce + 12 * sizeof(void*));
									*(sbyte**)((byte*)pSrce + 11 * sizeof(void*)) = sc_strncpy(*(sbyte**)((byte*)pSrce + 11 * sizeof(void*)), srceLocPtr, (Int32)(srceCommaPtr - srceLocPtr));
								}
							}
						}

						// A nonzero result from strimatch counts as a match. A null name on either
						// side never matches, so a source record without a name is always appended
						// and never freed.
						destNamePtr = *(sbyte**)((byte*)pDestAssyInfo + 11 * sizeof(void*));
						if (destNamePtr != null)
						{
							srceNamePtr = *(sbyte**)((byte*)pSrce + 11 * sizeof(void*));
							if (srceNamePtr != null && strimatch(destNamePtr, srceNamePtr) != 0)
							{
								match = 1;
								break;
							}
						}
						pAssyInfo = pDestAssyInfo;
						pDestAssyInfo = *(tagASSEMBLYINFO**)pDestAssyInfo;
					}while(pDestAssyInfo != null);
				}

				// The next source is read before this record is relinked or freed, because both
				// steps change or release its slot 0.
				tagASSEMBLYINFO* nextAssyInfo = *(tagASSEMBLYINFO**)pSrce; 
				// When nothing matched, the record is cut from its old list and becomes the new
				// tail of pDest. When something matched, pDest keeps its own record and the
				// duplicate is freed with everything it owns.
				if (match == 0)
				{
					*(tagASSEMBLYINFO**)pSrce = null;
					*(tagASSEMBLYINFO**)pAssyInfo = pSrce;
				}
				else
				{
					freeAssemblyInfoGuts(pSrce);
					sc_free(pSrce);
				}

				pSrce = nextAssyInfo;
			}while (pSrce != null);
		}
	}
	
	/// <summary>
	/// Copies into dest the int at trailer offset 8, the strings in slots 10, 13 and 14, and the
	/// ushorts at offsets 2 and 4, duplicating each string with strcopy. If dest or src is null,
	/// nothing happens.
	/// </summary>
	public static void addTlbInfoToAssemblyInfo(tagASSEMBLYINFO* dest, tagASSEMBLYINFO* src)
	{
		if (dest != null && src != null)
		{
			*(int*)((byte*)dest + 17 * sizeof(void*) + 8) = *(int*)((byte*)src + 17 * sizeof(void*) + 8);
			*(sbyte**)((byte*)dest + 13 * sizeof(void*)) = strcopy(*(sbyte**)((byte*)src + 13 * sizeof(void*)));
			*(sbyte**)((byte*)dest + 14 * sizeof(void*)) = strcopy(*(sbyte**)((byte*)src + 14 * sizeof(void*)));
			*(sbyte**)((byte*)dest + 10 * sizeof(void*)) = strcopy(*(sbyte**)((byte*)src + 10 * sizeof(void*)));
			*(ushort*)((byte*)dest + 17 * sizeof(void*) + 2) = *(ushort*)((byte*)src + 17 * sizeof(void*) + 2);
			*(ushort*)((byte*)dest + 17 * sizeof(void*) + 4) = *(ushort*)((byte*)src + 17 * sizeof(void*) + 4);
		}
	}

	/// <summary>
	/// Copies the other fields: the strings in slots 11, 12, 15 and 16 and the trailer byte at
	/// offset 1, each string duplicated with strcopy. Together with addTlbInfoToAssemblyInfo it
	/// covers every string slot from 10 to 16 and every trailer field that copyAssemblyInfo copies.
	/// It has no null check, so both pointers must be valid.
	/// </summary>
	public static void addAssemblyInfoToTlbInfo(tagASSEMBLYINFO* dest, tagASSEMBLYINFO* src)
	{
		*(sbyte**)((byte*)dest + 12 * sizeof(void*)) = strcopy(*(sbyte**)((byte*)src + 12 * sizeof(void*)));
		*(sbyte**)((byte*)dest + 11 * sizeof(void*)) = strcopy(*(sbyte**)((byte*)src + 11 * sizeof(void*)));
		*(sbyte**)((byte*)dest + 15 * sizeof(void*)) = strcopy(*(sbyte**)((byte*)src + 15 * sizeof(void*)));
		*(sbyte**)((byte*)dest + 16 * sizeof(void*)) = strcopy(*(sbyte**)((byte*)src + 16 * sizeof(void*)));
		*((byte*)dest + 17 * sizeof(void*) + 1) = *((byte*)src + 17 * sizeof(void*) + 1);
	}

	/// <summary>
	/// Frees one type record and what it owns: the name in slot 1 through sc_free, the GCHandle in
	/// slot 2 through freeGCHandle and the class info in slot 4 through freeAssemblyClassInfo. It
	/// neither follows nor frees the next record in slot 0, so callers unlink it first, as
	/// freeAssemblyInfoGuts does.
	/// </summary>
	public static void freeAssemblyTypeInfo(tagASSEMTYPEINFO* pTypeInfo)
	{
		if (pTypeInfo != null)
		{
			void* pClassPtr;
			void* pHandles;
			void* typePtr = *(void**)((byte*)pTypeInfo + sizeof(void*));
			if (typePtr != null)
			{
				*(void**)((byte*)pTypeInfo + sizeof(void*)) = sc_free(typePtr);
			}
			pHandles = *(void**)((byte*)pTypeInfo + 2 * sizeof(void*));
			if (pHandles != null)
			{
				*(void**)((byte*)pTypeInfo + 2 * sizeof(void*)) = freeGCHandle(pHandles);

			}
			pClassPtr = *(void**)((byte*)pTypeInfo + 4 * sizeof(void*));
			if (pClassPtr != null)
			{
				freeAssemblyClassInfo(pClassPtr);
				*(void**)((byte*)pTypeInfo + 4 * sizeof(void*)) = null;
			}
			sc_free(pTypeInfo);

		}
	}

	/// <summary>
	/// Frees every record from pHead onward, reading each next pointer before its record is
	/// released. It returns null so the caller can clear its head pointer in the same statement.
	/// </summary>
	public static void* freeAssemblyInfoList(tagASSEMBLYINFO* pHead)
	{
		tagASSEMBLYINFO* head = pHead;
		if (pHead != null)
		{
			tagASSEMBLYINFO* pAssyInfo;
			do
			{
				pAssyInfo = *(tagASSEMBLYINFO**)head;
				*(tagASSEMBLYINFO**)head = null;
				freeAssemblyInfoGuts(head);
				sc_free(head);
				head = pAssyInfo;
			}while (pAssyInfo != null);
		}
		return null;
	}

	/// <summary>
	/// Frees the record's contents and then the record. Records linked after it are not touched, so
	/// the caller must keep or free them separately.
	/// </summary>
	public static void freeAssemblyInfo(tagASSEMBLYINFO* pAssemblyInfo)
	{
		freeAssemblyInfoGuts(pAssemblyInfo);
		sc_free(pAssemblyInfo);
	}

	/// <summary>
	/// Frees what the record owns but not the record: the types of its three lists at slots 1 to 3
	/// and its seven strings at slots 10 to 16, clearing each field. The symbol table at slot 4
	/// belongs to the host and stays.
	/// </summary>
	public static void freeAssemblyInfoGuts(tagASSEMBLYINFO* pAssemblyInfo)
	{
		if (pAssemblyInfo != null)
		{
			Int32 index;
			for (index = 1; index <= 3; index++)
			{
				// Each list head moves on before its old first record is freed. The head therefore
				// never points at freed memory, and each list is empty when its loop ends.
				tagASSEMTYPEINFO** pTypeList = (tagASSEMTYPEINFO**)((byte*)pAssemblyInfo + index * sizeof(void*));
				while (*pTypeList != null)
				{
					tagASSEMTYPEINFO* pTypeInfo = *pTypeList;
					*pTypeList = *(tagASSEMTYPEINFO**)pTypeInfo;
					freeAssemblyTypeInfo(pTypeInfo);
				}
			}
			// Each string slot receives sc_free's result, the same pattern the type and browse
			// records use.
			for (index = 10; index <= 16; index++)
			{
				sbyte** pString = (sbyte**)((byte*)pAssemblyInfo + index * sizeof(void*));
				*pString = (sbyte*)sc_free(*pString);
			}
		}
	}

	/// <summary>
	/// Frees the GCHandle and returns null, so the caller can clear its field in the same statement.
	/// </summary>
	public static void* freeGCHandle(void* handle)
	{
		// The pointer must come from GCHandle.Alloc and must be freed only once. After Free its
		// target can be collected once nothing else refers to it.
		GCHandle gch = (GCHandle)new IntPtr(handle);
		gch.Free();
		return null;
	}

	/// <summary>
	/// Frees the class info's event names, their array and the record. The record holds the name
	/// count in its first slot and the array in its second.
	/// </summary>
	public static void freeAssemblyClassInfo(void* pClassInfo)
	{
		// The count in slot 0 is read as an int on every pass of the loop. Only the array slot is
		// checked for null: with a null array the count is ignored and only the record itself is
		// freed.
		sbyte** eventNames = *(sbyte***)((byte*)pClassInfo + sizeof(void*));
		if (eventNames != null)
		{
			Int32 index;
			for (index = 0; index < *(int*)pClassInfo; index++)
			{
				sc_free(eventNames[index]);
			}
			sc_free(eventNames);
		}
		sc_free(pClassInfo);
	}

	/// <summary>
	/// Frees the browse record's name, the GCHandle of its member and the record itself.
	/// </summary>
	public static void freeAssemblyBrowseInfo(tagASSEMBROWSEINFO* pBrowseInfo)
	{
		// The handle is read before anything is freed. Name and handle are released before the
		// record, so their slots are still readable while the record exists.
		void* pHandle = *(void**)((byte*)pBrowseInfo + 2 * sizeof(void*));
		sc_free(*(void**)((byte*)pBrowseInfo + sizeof(void*)));
		if (pHandle != null)
		{
			freeGCHandle(pHandle);
		}
		sc_free(pBrowseInfo);
	}

	/// <summary>
	/// Gives native code its own copy of a managed string on the host heap. Null yields null, and
	/// an empty string yields a one-byte buffer holding only the terminator. Any other string is
	/// converted to ANSI in a temporary HGlobal block, duplicated with strcopy, and the block is
	/// freed. createSymbolTableForAssembly releases such copies with sc_free.
	/// </summary>
	public static sbyte* MarshalAndCopyStringToAnsi(string managedStr)
	{
		sbyte* str = null;

		if (managedStr != null)
		{
			if (managedStr.Length > 0)
			{
				IntPtr ansiStr;
				ansiStr = Marshal.StringToHGlobalAnsi(managedStr);
				if (ansiStr != IntPtr.Zero)
				{
					str = strcopy((sbyte*)ansiStr.ToPointer());
					Marshal.FreeHGlobal(ansiStr);
				}
			}
			else
			{
				str = (sbyte*)sc_malloc(1);
				*str = 0;
			}
		}
		return str;
	}

	/// <summary>
	/// Frees each browse record in turn, reading the next link first because freeAssemblyBrowseInfo
	/// releases the record that holds it. Returns null so the caller can clear its head.
	/// </summary>
	public static void* freeAssemblyBrowseInfoList(tagASSEMBROWSEINFO* pHead)
	{
		tagASSEMBROWSEINFO* head = pHead;
		if (pHead != null)
		{
			tagASSEMBROWSEINFO* pAssyBrowseInfo;
			do
			{
				pAssyBrowseInfo = *(tagASSEMBROWSEINFO**)head;
				freeAssemblyBrowseInfo(head);
				head = pAssyBrowseInfo;
			} while (pAssyBrowseInfo != null);
		}
		return null;
	}

	/// <summary>
	/// Creates the text box under the native parent, reads Handle so the window exists, and passes
	/// that window handle out through pHandle. The return value is a GCHandle to the box, which
	/// every DotNetTextBox call below takes as aTextBox.
	/// </summary>
	public static void* GetDotNetTextBox(void** pHandle, void* parentHandle, void* viewId, Int32 left, Int32 top, Int32 width, Int32 height, bool showHScrollBar, bool textOnly, bool isModal)
	{
		DotNetTextBox dotNetTextBox = new DotNetTextBox(viewId, parentHandle, left, top, width, height, showHScrollBar, textOnly, isModal);
		IntPtr ptr = dotNetTextBox.Handle;
		*pHandle = ptr.ToPointer();
		
		GCHandle gch = GCHandle.Alloc(dotNetTextBox);
		
		IntPtr inst = (IntPtr)gch;
		return(inst.ToPointer());
	}

	/// <summary>
	/// Frees only the GCHandle from GetDotNetTextBox. No Dispose call is made here, and the pointer
	/// must not be passed to any other call afterwards.
	/// </summary>
	public static void ReleaseDotNetTextBox(void* aTextBox)
	{
		if (aTextBox != null)
		{
			IntPtr ptr = IntPtr.Zero;
			ptr = new IntPtr(aTextBox);
			
			GCHandle gch = (GCHandle)ptr;
			gch.Free();
		}
	}

	/// <summary>
	/// Casts to Control, so both grid and text box handles work, and reading Handle creates the
	/// window if needed. A handle to something that is not a Control throws InvalidCastException,
	/// which reaches the caller.
	/// </summary>
	public static void* GetDotNetWindowHandle(void* aDotNetControl)
	{
		if (aDotNetControl == null)
		{
			return null;
		}
		IntPtr ptr = IntPtr.Zero;
		ptr = new IntPtr(aDotNetControl);
		
		IntPtr handle;

		
		GCHandle gch = (GCHandle)ptr;
		handle = ((Control)gch.Target).Handle;
		return(handle.ToPointer());
	}

	public static void SetDotNetTextBoxBounds(void* aTextBox, Int32 left, Int32 top, Int32 width, Int32 height)
	{
		// Unlike the grid version, a failure here is written to the debug output before it is
		// dropped.
		if (aTextBox != null)
		{
			Object target ;
			IntPtr ptr  = IntPtr.Zero;
			ptr = new IntPtr(aTextBox);
			
			GCHandle gch = (GCHandle)ptr;
			target = gch.Target ;
			try
			{
				((DotNetTextBox)target).SetBounds(left, top, width, height);
			}
			catch(System.Exception e)
			{
				System.Diagnostics.Debug.WriteLine(e.Message);
			}
		}
	}
	
	/// <summary>
	/// In text-only mode the ANSI text becomes plain text. Otherwise it is loaded as RTF. Any other
	/// exception, including a failed cast, is only written to the debug output.
	/// </summary>
	public static void SetDotNetWindowText(void* aTextBox, sbyte* text)
	{
		if (aTextBox != null)
		{
			
			try
			{
				DotNetTextBox dotNetTextBox;

				IntPtr ptr = new IntPtr();
				ptr = new IntPtr(aTextBox);
				
				GCHandle gch = (GCHandle)ptr;
				dotNetTextBox = (DotNetTextBox)gch.Target ;
				if (dotNetTextBox.TextOnly)
				{
					dotNetTextBox.Text = Marshal.PtrToStringAnsi(new IntPtr(text));
				}
				else
				{
					try
					{
						// RichTextBox.Rtf throws ArgumentException for text that is not valid RTF.
						// Such text is shown as plain text, and IsOldStyle is set so that
						// SetDotNetWindowFont later applies a font and calls UpdateVEEModel.
						dotNetTextBox.Rtf = Marshal.PtrToStringAnsi(new IntPtr(text));
					}
					catch (ArgumentException)
					{
						dotNetTextBox.Text = Marshal.PtrToStringAnsi(new IntPtr(text));
						dotNetTextBox.IsOldStyle = true;
					}

				}
			}
			catch(System.Exception e)
			{
				System.Diagnostics.Debug.WriteLine(e.Message);
			}
		}
	}

	public static void SetDotNetWindowFont(void* aTextBox, void* hFont)
	{
		if (aTextBox != null)
		{
			DotNetTextBox dotNetTextBox;

			Font createdFont ;
			IntPtr ptr1;

			IntPtr ptr =  new IntPtr();
			ptr = new IntPtr(aTextBox);

			GCHandle gch = (GCHandle)ptr;
			Object target = gch.Target;
			ptr1 = new IntPtr(hFont);
			// FromHfont runs outside the try, so an exception from it reaches the caller. The GDI
			// font handle itself is not released here.
			createdFont = System.Drawing.Font.FromHfont(ptr1);
			try
			{
				dotNetTextBox = ((DotNetTextBox)target);
				// A rich-text box that is not old style gets no font from this call. For an
				// old-style box, UpdateVEEModel runs after the font change and IsOldStyle is
				// cleared, so that step happens only once per fallback.
				if (dotNetTextBox.TextOnly || dotNetTextBox.IsOldStyle)
				{
					dotNetTextBox.Font = createdFont;
					if (dotNetTextBox.IsOldStyle)
					{
						dotNetTextBox.UpdateVEEModel();
						dotNetTextBox.IsOldStyle = false;
					}
				}
			}
			catch(System.Exception)
			{
			}
		}
	}
	
	public static void SetDotNetTextBoxFontAndColor(void* aTextBox)
	{
		if (aTextBox != null)
		{
			FontDialog fontDialog;
			DotNetTextBox dotNetTextBox;

			IntPtr ptr1;

			IntPtr ptr2 = new IntPtr();
			ptr2 = new IntPtr(aTextBox);


			GCHandle gch = (GCHandle)ptr2;
			Object target = gch.Target ;
			try
			{
				dotNetTextBox = (DotNetTextBox)target;
				ptr1 = dotNetTextBox.Handle;
				// Message 1087 goes to the box's own window, with zero for both arguments, before
				// the dialog opens.
				SendMessageA((HWND__*)ptr1.ToPointer(), 1087u, 0u, 0);
				fontDialog = new FontDialog();
				fontDialog.ShowColor = true;
				// The dialog starts from the current selection's font and color and writes back to
				// the selection only. Any result other than Cancel applies, and exceptions are
				// swallowed.
				fontDialog.Font = dotNetTextBox.SelectionFont;
				fontDialog.Color = dotNetTextBox.SelectionColor;
				if (fontDialog.ShowDialog() != DialogResult.Cancel)
				{
					dotNetTextBox.SelectionFont = fontDialog.Font;
					dotNetTextBox.SelectionColor = fontDialog.Color;
				}
			}
			catch(System.Exception)
			{
			}
		}
	}
	
	/// <summary>
	/// Vertical scrolling stays on in both cases; only the horizontal bar is switched.
	/// </summary>
	public static void ShowDotNetTextBoxHScrollBar(void* aTextBox, bool bShowHScrollBar)
	{
		if (aTextBox != null)
		{
			Object target ;
			IntPtr ptr  = IntPtr.Zero;
			ptr = new IntPtr(aTextBox);
			
			GCHandle gch = (GCHandle)ptr;
			target = gch.Target ;
			try
			{
				if (bShowHScrollBar)
				{
					((DotNetTextBox)target).ScrollBars = RichTextBoxScrollBars.Both;
				}
				else
				{
					((DotNetTextBox)target).ScrollBars = RichTextBoxScrollBars.Vertical;
				}
			}
			catch(System.Exception)
			{
			}
		}
	}
	
	/// <summary>
	/// Replaces the current selection, or inserts at the caret, with text: as plain text in
	/// text-only mode, as RTF otherwise.
	/// </summary>
	public static void InsertDotNetTextBoxWithString(void* aTextBox, String text)
	{
		if (aTextBox != null)
		{
			DotNetTextBox dotNetTextBox;


			IntPtr ptr1 = new IntPtr();
			ptr1 = new IntPtr(aTextBox);

			GCHandle gch1 = (GCHandle)ptr1;
			Object target1 = gch1.Target ;
			dotNetTextBox = null;
			try
			{
				dotNetTextBox = (DotNetTextBox)target1;
				if (dotNetTextBox.TextOnly)
				{
					dotNetTextBox.SelectedText = text;
				}
				else
				{
					dotNetTextBox.SelectedRtf = text;
				}
			}
			catch (ArgumentException)
			{
				// Text that is not valid RTF is inserted again as plain text, but only for a rich
				// box. A failure of that second attempt is swallowed.
				try
				{
					if (dotNetTextBox != null && text != null && !dotNetTextBox.TextOnly)
					{
						dotNetTextBox.SelectedText = text;
					}

				}
				catch(System.Exception)
				{
				}
			}
			finally
			{
				// Focus moves to the box through native SetFocus whether or not the insert worked,
				// provided the cast succeeded.
				if (dotNetTextBox != null)
				{
					IntPtr ptr2 = dotNetTextBox.Handle;
					SetFocus((HWND__*)ptr2.ToPointer());
				}
			}
		}
	}
	
	public static void InsertDotNetTextBoxWithFile(void* aTextBox, sbyte* fileName)
	{
		StreamReader streamReader = null;
		String text = null;

		try
		{
			streamReader = new StreamReader(new String(fileName));
			text = streamReader.ReadToEnd();
		}
		catch (System.Exception e)
		{
			// The exception message goes to reportCaution as ANSI text and nothing is inserted.
			// The finally block still closes the reader before the method returns.
			IntPtr ptr1 = Marshal.StringToHGlobalAnsi(e.Message);
			if (ptr1 != IntPtr.Zero)
			{
				reportCaution((sbyte*)ptr1.ToPointer());
				Marshal.FreeHGlobal(ptr1);
			}
			return;
		}
		finally
		{
			if (streamReader != null)
			{
				streamReader.Close();
			}
		}
		// Reached only after a complete read. The file's text is then inserted like any other
		// string, as RTF for a rich box.
		InsertDotNetTextBoxWithString(aTextBox, text);
	}
	
	public static void InsertDotNetTextBox(void* aTextBox, sbyte* pszText)
	{
		// The ANSI text is widened to a managed string and takes the same path as
		// InsertDotNetTextBoxWithString.
		InsertDotNetTextBoxWithString(aTextBox, new String(pszText));
	}

	public static void SetDotNetTextBoxReadonly(void* aTextBox, bool readOnly, Int32 r, Int32 g, Int32 b, Int32 rText, Int32 gText, Int32 bText)
	{
		if (aTextBox != null)
		{
			DotNetTextBox dotNetTextBox;

			IntPtr ptr = new IntPtr();
			ptr = new IntPtr(aTextBox);
			
			GCHandle gch = (GCHandle)ptr;
			Object target = gch.Target ;
			try
			{
				dotNetTextBox = (DotNetTextBox)target;
				dotNetTextBox.ReadOnly = readOnly;
				// Only a read-only rich box loses its border. Editable boxes and text-only boxes
				// keep the 3D border.
				if (readOnly && !dotNetTextBox.TextOnly)
				{
					dotNetTextBox.BorderStyle = BorderStyle.None;
				}
				else
				{
					dotNetTextBox.BorderStyle = BorderStyle.Fixed3D;
				}
				// Color.FromArgb throws for any component outside 0 to 255, for example r = 300.
				// The catch then leaves ReadOnly and the border already applied but both colors
				// unchanged.
				dotNetTextBox.BackColor = System.Drawing.Color.FromArgb(r, g, b);
				dotNetTextBox.ForeColor = System.Drawing.Color.FromArgb(rText, gText, bText);
			}
			catch(System.Exception)
			{
			}
		}
	}
	
	public static void SetDotNetTextBoxBackgroundColor(void* aTextBox, Int32 r, Int32 g, Int32 b)
	{
		if (aTextBox != null)
		{
			IntPtr ptr = new IntPtr();
			ptr = new IntPtr(aTextBox);
			
			GCHandle gch = (GCHandle)ptr;
			Object target = gch.Target ;
			// An out-of-range component or a failed cast is swallowed, leaving the old background
			// in place.
			try
			{
				DotNetTextBox dotNetTextBox = (DotNetTextBox)target;
				dotNetTextBox.BackColor = System.Drawing.Color.FromArgb(r, g, b);
			}
			catch(System.Exception)
			{
			}
		}
	}
	
	public static void DotNetTextBoxUpdateVEEModel(void* aTextBox)
	{
		if (aTextBox != null)
		{
			Object target ;
			IntPtr ptr  = IntPtr.Zero;
			ptr = new IntPtr(aTextBox);
			
			GCHandle gch = (GCHandle)ptr;
			target = gch.Target ;
			// Exceptions from UpdateVEEModel or from the cast are swallowed.
			try
			{
				((DotNetTextBox)target).UpdateVEEModel();
			}
			catch(System.Exception)
			{
			}
		}
	}
	
	/// <summary>
	/// Returns 1 or 0 instead of bool, with 0 for a null handle or for any exception.
	/// </summary>
	public static Int32 GetDotNetWindowCanUndo(void* aTextBox)
	{
		Int32 canUndo ;
		if (aTextBox == null)
		{
			return 0;
		}
		
		IntPtr ptr = new IntPtr();
		ptr = new IntPtr(aTextBox);

		GCHandle gch = (GCHandle)ptr;
		Object target = gch.Target ;
		try
		{
			canUndo = ((DotNetTextBox)target).CanUndo ? 1 : 0;
		}
		catch(Exception)
		{
			canUndo = 0;
		}
		
		return canUndo;
	}
	
	/// <summary>
	/// Same convention as GetDotNetWindowCanUndo: 1 if redo is possible, 0 otherwise or on failure.
	/// </summary>
	public static Int32 GetDotNetWindowCanRedo(void* aTextBox)
	{
		Int32 canRedo ;
		if (aTextBox == null)
		{
			return(0);
		}
		
		IntPtr ptr = new IntPtr();
		ptr = new IntPtr(aTextBox);

		GCHandle gch = (GCHandle)ptr;
		Object target = gch.Target ;
		try
		{
			canRedo = ((DotNetTextBox)target).CanRedo ? 1 : 0;
		}
		catch(Exception)
		{
			canRedo = 0;
		}
		
		return canRedo;
	}
	
	public static void DotNetWindowUndo(void* aTextBox)
	{
		if (aTextBox != null)
		{
			Object target ;
			IntPtr ptr  = IntPtr.Zero;
			ptr = new IntPtr(aTextBox);
			
			GCHandle gch = (GCHandle)ptr;
			target = gch.Target ;
			// Undo and Redo run directly on the box, and failures are swallowed without a trace.
			try
			{
				((DotNetTextBox)target).Undo();
			}
			catch(Exception)
			{
			}
		}
	}
	
	public static void DotNetWindowRedo(void* aTextBox)
	{
		if (aTextBox != null)
		{
			Object target ;
			IntPtr ptr  = IntPtr.Zero;
			ptr = new IntPtr(aTextBox);
			
			GCHandle gch = (GCHandle)ptr;
			target = gch.Target ;
			try
			{
				((DotNetTextBox)target).Redo();
			}
			catch(Exception)
			{
			}
		}
	}
	
	public static void RenderDotNetTextBoxToDC(void* aTextBox, void* aDC, void* pRect)
	{
		if (aTextBox != null)
		{
			DotNetTextBox dotNetTextBox;

			Int32 textLength;
			
			IntPtr ptr = new IntPtr();
			ptr = new IntPtr(aTextBox);
			
			GCHandle gch = (GCHandle)ptr;
			Object target = gch.Target ;
			try
			{
				dotNetTextBox = (DotNetTextBox)target;
				// FormatRangeDone is called both before and after the FormatRange call.
				dotNetTextBox.FormatRangeDone(); 
				textLength = dotNetTextBox.TextLength;
				// pRect must point to a tagRECT and aDC must be a device context. The range runs
				// from character 0 to TextLength, which is the whole text.
				dotNetTextBox.FormatRange(*(tagRECT*)pRect, (HDC__*)aDC, 0, textLength);
				dotNetTextBox.FormatRangeDone();
			}
			catch(Exception)
			{
			}
		}
	}
	
	public static void ConvertTextToRTF(sbyte* text, void* hFont, Int32 r, Int32 g, Int32 b, sbyte** pRTF)
	{
		// When text or pRTF is null nothing is written, and *pRTF keeps its old value.
		if (text != null && pRTF != null)
		{
			RichTextBox richTextBox = new RichTextBox();
			String rtf;
			Font createdFont;

			IntPtr ptr = new IntPtr();
			ptr = new IntPtr(hFont);
			createdFont = System.Drawing.Font.FromHfont(ptr);
			System.Drawing.Color foreColor = System.Drawing.Color.FromArgb(r, g, b);
			// Invalid RTF is loaded as plain text instead, so any input produces output.
			try
			{
				richTextBox.Rtf = new String(text);
			}
			catch (ArgumentException)
			{
				richTextBox.Text = new String(text);
			}
			// Font and color are set after the text is loaded, and the result is read back as RTF.
			// The temporary box and the Font made from hFont are disposed, but hFont itself is
			// not. *pRTF receives a host-heap copy from MarshalAndCopyStringToAnsi.
			richTextBox.Font = createdFont;
			richTextBox.ForeColor = foreColor;
			rtf = richTextBox.Rtf;
			richTextBox.Dispose();
			createdFont.Dispose();
			*pRTF = MarshalAndCopyStringToAnsi(rtf);
		}
	}

	/// <summary>
	/// Clears the three pointer slots that ReleaseWrapper inspects: the name in slot 0, the object
	/// handle in slot 1 and the AppDomain handle in slot 2. It must run before DestroyWrapper sees
	/// the wrapper, because DestroyWrapper treats any nonzero slot as something to release.
	/// </summary>
	public static Vee2NetWrapper* InitializeWrapper(Vee2NetWrapper* wrapper)
	{
		*(void**)wrapper = null;
		*(void**)((byte*)wrapper + sizeof(void*)) = null;
		*(void**)((byte*)wrapper + 2 * sizeof(void*)) = null;
		return(wrapper);
	}

	public static void DestroyWrapper(Vee2NetWrapper* wrapper)
	{
		// When all three slots are null, ReleaseWrapper, and with it ManagedWrapper.mterminate, is
		// skipped.
		if (*(void**)((byte*)wrapper + 2 * sizeof(void*)) != null || *(void**)((byte*)wrapper + sizeof(void*)) != null || *(void**)wrapper != null)
		{
			ReleaseWrapper(wrapper);
		}
	}

	public static void ReleaseWrapper(Vee2NetWrapper* wrapper)
	{
		void* nameString;
		void* domainHandle;

		// Releases in a fixed order: the object handle, then the AppDomain, then mterminate, then
		// the name. Each slot is cleared right after its release, so a second call finds nothing
		// to free.
		void* objectHandle = *(void**)((byte*)wrapper + sizeof(void*));
		if (objectHandle != null)
		{
			GCHandle gch = (GCHandle)new IntPtr(objectHandle);
			gch.Free();

			*(void**)((byte*)wrapper + sizeof(void*)) = null;
		}
		domainHandle = *(void**)((byte*)wrapper + 2 * sizeof(void*));
		if (domainHandle != null)
		{
			GCHandle gch1 = (GCHandle)new IntPtr(domainHandle);
			// Target is read before Free because a freed handle no longer yields its object. The
			// domain is unloaded only after its handle has been freed.
			AppDomain target = (AppDomain)gch1.Target ;

			gch1.Free();
			AppDomain.Unload(target);
			*(void**)((byte*)wrapper + 2 * sizeof(void*)) = null;
		}
		// mterminate runs on every call of this method, even when no slot was set.
		ManagedWrapper.mterminate();
		nameString = *(void**)wrapper;
		if (nameString != null)
		{
			IntPtr ptr;

			ptr = new IntPtr(nameString);
			// The name must have been allocated with the COM task allocator, because it is
			// released with FreeCoTaskMem.
			Marshal.FreeCoTaskMem(ptr);
			*(void**)wrapper = null;
		}
	}

	/// <summary>
	/// Fills the sink's slots that ConnectEvent reads: context in slot 1, type record in slot 3,
	/// the IUnknown in slot 4, the name count in slot 5 and the name array in slot 6. Slots 0 and 2
	/// are not written.
	/// </summary>
	public static DotNetEvent* InitializeEvent(DotNetEvent* eventSink, void* context, tagASSEMTYPEINFO* typeInfo, IUnknown* unknown, Int32 count, sbyte** names)
	{
		*(void**)((byte*)eventSink + sizeof(void*)) = context;
		*(tagASSEMTYPEINFO**)((byte*)eventSink + 3 * sizeof(void*)) = typeInfo;
		*(IUnknown**)((byte*)eventSink + 4 * sizeof(void*)) = unknown;
		*(int*)((byte*)eventSink + 5 * sizeof(void*)) = count;
		*(sbyte***)((byte*)eventSink + 6 * sizeof(void*)) = names;
		return(eventSink);
	}

	public static Int32 DisconnectEvent(DotNetEvent* eventSink)
	{
		// Returns 1 when the sink has no Vee2NetEvent handle. Otherwise it returns the result of
		// RemoveFromEvent, or 0 if that throws. The handle itself stays for ReleaseEvent to free.
		Int32 result =1 ;
		Vee2NetEvent target;
		IntPtr ptr1;
		ptr1 = new IntPtr(*(void**)eventSink);
		if (ptr1 != System.IntPtr.Zero)
		{
			GCHandle gch = (GCHandle)new IntPtr(*(void**)eventSink);
			target = (Vee2NetEvent)gch.Target ;
			try
			{
				result = target.RemoveFromEvent();
			}
			catch (Exception)
			{
				result = 0;
			}
		}
		return result;
	}

	/// <summary>
	/// Connects the sink's user functions to the events of the object behind pComObj, through a
	/// Vee2NetEvent made by the Vee2Net of the object's domain; its GCHandle goes into the sink's
	/// first slot. Returns the result of AddToEvent, or 0 if anything throws.
	/// </summary>
	public static Int32 ConnectEvent(DotNetEvent* eventSink, void** pComObj)
	{
		try
		{
			tagASSEMTYPEINFO* typeInfo = *(tagASSEMTYPEINFO**)((byte*)eventSink + 3 * sizeof(void*));
			IntPtr typeHandle = IntPtr.Zero;
			if (typeInfo != null)
			{
				// The type handle comes from slot 2 of the type record, the same GCHandle that
				// freeAssemblyTypeInfo frees. Without a type record it is IntPtr.Zero.
				typeHandle = new IntPtr(*(void**)((byte*)typeInfo + 2 * sizeof(void*)));
			}
			// The count in slot 5 must not exceed the length of the name array in slot 6, because
			// each of that many entries is read as an ANSI string.
			String[] userFuncNames = new String[*(int*)((byte*)eventSink + 5 * sizeof(void*))];
			sbyte** names = *(sbyte***)((byte*)eventSink + 6 * sizeof(void*));
			for (Int32 index = 0; index < userFuncNames.Length; index++)
			{
				userFuncNames[index] = new String(names[index]);
			}
			// The managed object behind the IUnknown in slot 4 must be a Vee2Net. Any other object
			// throws InvalidCastException, and the method returns 0.
			Vee2Net vee2Net = (Vee2Net)Marshal.GetObjectForIUnknown(new IntPtr(*(void**)((byte*)eventSink + 4 * sizeof(void*))));
			Vee2NetEvent vee2NetEvent = vee2Net.CreateVee2NetEvent();
			// Slot 0 is written only after AddToEvent returns, so a throw leaves the sink without
			// a handle.
			Int32 result = vee2NetEvent.AddToEvent(typeHandle, new IntPtr(*pComObj), new IntPtr(*(void**)((byte*)eventSink + sizeof(void*))), userFuncNames);
			*(void**)eventSink = ((IntPtr)GCHandle.Alloc(vee2NetEvent)).ToPointer();
			return result;
		}
		catch (Exception)
		{
			return 0;
		}
	}

	/// <summary>
	/// Cleans the sink up before it is deleted: frees the GCHandle of its Vee2NetEvent, if any.
	/// </summary>
	public static void ReleaseEvent(DotNetEvent* eventSink)
	{
		if (*(void**)eventSink != null)
		{
			*(void**)eventSink = freeGCHandle(*(void**)eventSink);
		}
	}

	/// <summary>
	/// The handle is freed before delete, because the sink's memory, slot 0 included, is gone
	/// afterwards.
	/// </summary>
	public static void dotNetEventDelete(DotNetEvent* pEventSink)
	{
		if (pEventSink != null)
		{
			ReleaseEvent(pEventSink);
			delete(pEventSink);
		}
	}

	/// <summary>
	/// Bit 0 of flags decides whether the sink memory is deleted. The handle is released either
	/// way, and the same pointer is returned in both cases.
	/// </summary>
	public static void* DestroyEvent(DotNetEvent* eventSink, UInt32 flags)
	{
		ReleaseEvent(eventSink);
		if ((flags & 1) != 0)
		{
			delete(eventSink);
		}
		return(eventSink);
	}

	/// <summary>
	/// Only swaps the argument order for ConnectEvent, which takes the sink first.
	/// </summary>
	public static int dotNetEventConnect(void** pComObj, DotNetEvent* pEventSink)
	{
		return ConnectEvent(pEventSink, pComObj);
	}

	/// <summary>
	/// Forwards to DisconnectEvent, so it also returns 1 when no event was connected.
	/// </summary>
	public static int dotNetEventDisconnect(DotNetEvent* pEventSink)
	{
		return(DisconnectEvent(pEventSink));
	}
}
