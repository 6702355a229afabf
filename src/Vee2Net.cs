/*
 * Exposes .NET assemblies, types, objects and events to a native host through COM pointers, native
 * VARIANT pointers and GCHandle values passed as IntPtr. Vee2Net is the entry object: it creates
 * instances, invokes instance and static members, converts VARIANT data to CLR types, and hands
 * out a shared AssemblyReflector, a shared XMLDocParser and a fresh Vee2NetEvent per request.
 * Vee2NetEvent connects events by having DelegateBridgeAssemblyGenerator write and compile a
 * bridge class, loading it, and attaching delegates that pass each event to the host object
 * through CallEventHandler. The Managed*Info classes carry metadata across domains, and
 * Vee2NetUtils copies or removes assembly files in a folder. Every class here that overrides
 * InitializeLifetimeService returns null, so its remoting lease never expires while its domain
 * lives.
 */
using System;

using System.Collections;
using System.Reflection;
using System.Runtime.Remoting;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Policy;
using System.Xml.XPath;
using System.IO;
using Microsoft.VisualC;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Text;


/// <summary>
/// Static file helpers that place an assembly file into a folder under its own file name, or delete
/// it from there.
/// </summary>
public class Vee2NetUtils : MarshalByRefObject
{
    /// <summary>
    /// Copies with IO errors ignored (catchIOException 1) and discards the destination path the
    /// full overload reports.
    /// </summary>
    public static int CopyAssemblyToDirectory(string destDir, string assemblySrcPath)
    {
		string assemblyDestPath = null;

		return Vee2NetUtils.CopyAssemblyToDirectory(destDir, assemblySrcPath, 1, ref assemblyDestPath);
	}

    /// <summary>
    /// Returns 1 when the destination already matches the source or a copy was tried, and 0 when
    /// nothing was copied. assemblyDestPath is always set to destDir plus the source file name,
    /// even when 0 is returned.
    /// </summary>
    public static int CopyAssemblyToDirectory(string destDir, string assemblySrcPath, int catchIOException, ref string assemblyDestPath)
    {
		string fileName = Path.GetFileName(assemblySrcPath);

		assemblyDestPath = Path.Combine(destDir, fileName);

		FileInfo source = new FileInfo(assemblySrcPath);
		FileInfo destination = new FileInfo(assemblyDestPath);

		// A destination with the same last write time and the same length as the source counts as
		// up to date and is not copied again.
		if (source.Exists && destination.Exists)
		{
			DateTime destLastWriteTime = destination.LastWriteTime;
			DateTime sourceLastWriteTime = source.LastWriteTime;

			if (DateTime.Equals(sourceLastWriteTime, destLastWriteTime) && source.Length == destination.Length)
			{
				return 1;
			}
		}
		
		// The path comparison ignores case, so copying a file onto itself is skipped and returns
		// 0; a missing source also returns 0.
		if (string.Compare(assemblyDestPath, assemblySrcPath, true) != 0 && File.Exists(assemblySrcPath))
        {
			// When catchIOException is nonzero an IOException from the copy is swallowed and the
			// method still returns 1; any other exception, and every exception when it is 0,
			// reaches the caller.
			if (catchIOException != 0)
			{
				try
				{
					File.Copy(assemblySrcPath, assemblyDestPath, true);
				}
				catch (IOException)
				{
				}
			}
			else
			{
				File.Copy(assemblySrcPath, assemblyDestPath, true);
			}
			
			return 1;
        }

        return 0;
    }

    /// <summary>
    /// Deletes destDir plus the file name of assemblyPath; every exception is swallowed, so the
    /// caller gets no signal whether the file was removed.
    /// </summary>
    public static void RemoveAssemblyFromDirectory(string destDir, string assemblyPath)
    {  
		string fileName = Path.GetFileName(assemblyPath);
        string assemblyDestPath = Path.Combine(destDir, fileName);
  
		try
		{
			File.Delete(assemblyDestPath);
		}
		catch (IOException)
		{
		}
		catch (Exception)
		{
		}
    }
}
/// <summary>
/// Serializable rather than MarshalByRefObject, so a copy of this object is sent across a domain
/// boundary instead of a proxy.
/// </summary>
[Serializable]
public class ManagedParameterInfo
{
    public ManagedParameterInfo() 
    { 
		m_name = null;
		// IsOut is an int flag: 0 means not an out parameter, any other value means it is one.
		m_isOut = 0;
    }

	public string Name
	{
		set
		{
			m_name = value;
		}
		get
		{
			return m_name;
		}
	}

	public int IsOut
	{
		set
		{
			m_isOut = value;
		}
		get
		{
			return m_isOut;
		}
	}

	private string m_name; 
	private int m_isOut;
}
/// <summary>
/// Holds the event names found for a class; the array is null until it is set.
/// </summary>
public class ManagedClassInfo : MarshalByRefObject
{
	/// <summary>
	/// A null lease keeps the remoted object alive for the life of its domain instead of letting it
	/// be collected after the default lease time.
	/// </summary>
	public override object InitializeLifetimeService()
	{
		return null;
	}
	
    public ManagedClassInfo() 
    { 
    }

	public string[] EventNames
	{
		set
		{
			m_eventNames = value;
		}
		get
		{
			return m_eventNames;
		}
	}
	
	private string[] m_eventNames;
}
/// <summary>
/// Describes one type: its name, a TypeKind value, optional class details and a GCHandle for the
/// type object.
/// </summary>
public class ManagedTypeInfo : MarshalByRefObject
{
	public override object InitializeLifetimeService()
	{
		return null;
	}

	public ManagedTypeInfo(TypeKind kind)
    {
		m_kind = kind;
    }

	public string Name
	{
		set
		{
			m_name = value;
		}
		get
		{
			return m_name;
		}
	}

	/// <summary>
	/// Holds a GCHandle as an IntPtr and owns it: assigning a new value frees the handle stored
	/// before, and IntPtr.Zero means none is held.
	/// </summary>
	public System.IntPtr Type
	{
		set
		{
			if (m_type != System.IntPtr.Zero)
			{
				GCHandle gcH = (GCHandle)m_type;

				gcH.Free();
			}

			m_type = value;
		}
		get
		{
			return m_type;
		}
	}
	
	public TypeKind TypeKind
	{
		set
		{
			m_kind = value;
		}
		get
		{
			return m_kind;
		}
	}

	public ManagedClassInfo ClassInfo
	{
		set
		{
			m_classInfo = value;
		}
		get
		{
			return m_classInfo;
		}
    }

	private string m_name;
	private IntPtr m_type;
	private TypeKind m_kind;
	private ManagedClassInfo m_classInfo;
}
/// <summary>
/// Assembly metadata filled in by the caller; the constructor leaves the three lists empty rather
/// than null, so callers can add to them at once.
/// </summary>
public class ManagedAssemblyInfo : MarshalByRefObject
{
	public override object InitializeLifetimeService()
	{
		return null;
	}

    public ManagedAssemblyInfo()
    {
		m_isPrimaryInterop = false;
		m_managedTypeInfos = new ArrayList();
		m_topLevelNamespaces = new ArrayList();
		m_namespaces = new ArrayList();
    }

	public string Title
	{
		set
		{
			m_title = value;
		}
		get
		{
			return m_title;
		}
	}

	public string Description
	{
		set
		{
			m_description = value;
		}
		get
		{
			return m_description;
		}
	}

	public string FileName
	{
		set
		{
			m_fileName = value;
		}
		get
		{
			return m_fileName;
		}
	}

	public string Name
	{
		set
		{
			m_name = value;
		}
		get
		{
			return m_name;
		}
	}

	public string DisplayName
	{
		set
		{
			m_displayName = value;
		}
		get
		{
			return m_displayName;
		}
	}

	public string CodeBase
	{
		set
		{
			m_codeBase = value;
		}
		get
		{
			return m_codeBase;
		}
	}

	public string Guid
	{
		set
		{
			m_guid = value;
		}
		get
		{
			return m_guid;
		}
	}

	/// <summary>
	/// MarshalAs U1 makes the bool travel as a single byte when the property is called through
	/// interop; IsPrimaryInterop does the same.
	/// </summary>
	public bool IsInGAC
	{
		[param : MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		set
		{
			m_isInGAC = value;
		}
		[return : MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		get
		{
			return m_isInGAC;
		}
	}
	
	public bool IsPrimaryInterop 
	{
		[param : MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		set
		{
			m_isPrimaryInterop = value;
		}
		[return : MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		get
		{
			return m_isPrimaryInterop;
		}
	}

	public ArrayList ManagedTypeInfos
	{
		set
		{
			m_managedTypeInfos = value;
		}
		get
		{
			return m_managedTypeInfos;
		}
	}

	public ArrayList TopLevelNamespaces
	{
		set
		{
			m_topLevelNamespaces = value;
		}
		get
		{
			return m_topLevelNamespaces;
		}
	}

	public ArrayList Namespaces
	{
		set
		{
			m_namespaces = value;
		}
		get
		{
			return m_namespaces;
		}
	}
	
	private string		m_title;
	private string		m_description;
	private string		m_fileName;
	private string		m_name;
	private string		m_displayName;
	private string		m_codeBase;
	private bool		m_isInGAC;
	private bool		m_isPrimaryInterop;
	private string		m_guid;
	private ArrayList	m_managedTypeInfos;
	private ArrayList   m_topLevelNamespaces;
	private ArrayList   m_namespaces;
	private ArrayList	m_generatedAssemblies;
};
/// <summary>
/// Describes one browsable member; MemberKind is a plain int whose meaning is left to the caller.
/// </summary>
public class ManagedBrowseInfo : MarshalByRefObject
{
	public override object InitializeLifetimeService()
	{
		return null;
	}

	public string Name
	{
		set
		{
			m_name = value;
		}
		get
		{
			return m_name;
		}
	}

	/// <summary>
	/// Like ManagedTypeInfo.Type, this owns a GCHandle: replacing the value frees the old handle
	/// first.
	/// </summary>
	public System.IntPtr MemberInfo
	{
		set
		{
			if (m_memberInfo != System.IntPtr.Zero)
			{
				GCHandle gcH = (GCHandle)m_memberInfo;

				gcH.Free();
			}

			m_memberInfo = value;
		}
		get
		{
			return m_memberInfo;
		}
	}
	
	public int MemberKind
	{
		set
		{
			m_kind = value;
		}
		get
		{
			return m_kind;
		}
	}

	private string m_name;
	private IntPtr m_memberInfo;
	private int m_kind;
}
/// <summary>
/// Serves as the notify sink for type library conversion and records assemblies that the current
/// domain could not resolve.
/// </summary>
public class AssemblyReflector : MarshalByRefObject, ITypeLibImporterNotifySink
{
	public override object InitializeLifetimeService()
	{
		return null;
	}
	
	public AssemblyReflector()
    {
		m_loadedAssemblies = new Hashtable();
		m_loadedAssembliesByName = new Hashtable();
        m_typeLibConverter = new TypeLibConverter();
    }
	
	public ArrayList GeneratedAssemblyFiles
	{
		get
		{
			return m_generatedAssemblyFiles;
		}
	}

	public ArrayList UnresolvedAssemblies
	{
		get
		{
			return m_unresolvedAssemblies;
		}
	}

	/// <summary>
	/// Collects each unresolved name once and returns null, so the load still fails.
	/// m_unresolvedAssemblies exists only between InstallResolveEventHandler and
	/// UninstallResolveEventHandler, so the handler must be attached only in that window.
	/// </summary>
	public Assembly AssemblyResolveEventHandler(Object sender, ResolveEventArgs args)
	{
		if (m_unresolvedAssemblies.IndexOf(args.Name) < 0)
		{
			m_unresolvedAssemblies.Add(args.Name);
		}
		
		return null;
	}

	/// <summary>
	/// Starts a new empty list on each install, so names from an earlier install are dropped.
	/// </summary>
	public void InstallResolveEventHandler()
	{
		m_unresolvedAssemblies = new ArrayList();
		AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);
	}

	/// <summary>
	/// A new delegate on the same target and method compares equal to the one added, so -= removes
	/// the handler that was installed.
	/// </summary>
	public void UninstallResolveEventHandler()
	{
		m_unresolvedAssemblies = null;
		AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
	}
	
	/// <summary>
	/// Frees a GCHandle handed out as an IntPtr; the pointer must not be used after this call.
	/// </summary>
	public void FreeGCHandle(IntPtr pGCHandle)
	{
		GCHandle gcH = (GCHandle)pGCHandle;
		gcH.Free();
	}

	/// <summary>
	/// Importer events such as warnings are ignored.
	/// </summary>
	public void ReportEvent(ImporterEventKind eventKind, int code, string msg)
    {
    }

	/// <summary>
	/// Returns the assembly for a type library that the library being converted refers to. It is
	/// converted once, into a file named after it in the current domain's base folder.
	/// </summary>
	public Assembly ResolveRef(object typeLib)
	{
		string typeLibName = Marshal.GetTypeLibName((System.Runtime.InteropServices.ComTypes.ITypeLib)typeLib);
		// The cache is keyed by type library name, so each referenced library is converted once
		// per reflector.
		Assembly assembly = (Assembly)m_loadedAssembliesByName[typeLibName];

		if (assembly == null)
		{
			// A library named X is written to the domain's base folder as X.dll.
			string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, typeLibName + ".dll");
			System.Reflection.Emit.AssemblyBuilder assemblyBuilder = m_typeLibConverter.ConvertTypeLibToAssembly(typeLib, fileName, TypeLibImporterFlags.None, this, null, null, null, null);

			// Save is given only the file name; the full path was passed to the conversion.
			assemblyBuilder.Save(Path.GetFileName(fileName));
			if (m_generatedAssemblyFiles == null)
			{
				m_generatedAssemblyFiles = new ArrayList();
			}
			m_generatedAssemblyFiles.Add(fileName);
			// The AssemblyBuilder itself is cached and returned as the resolved assembly.
			m_loadedAssembliesByName[typeLibName] = assemblyBuilder;
			assembly = assemblyBuilder;
		}

		return assembly;
	}

	private Hashtable			m_loadedAssemblies;
	private Hashtable			m_loadedAssembliesByName;
	private TypeLibConverter	m_typeLibConverter;
	private ArrayList			m_generatedAssemblyFiles;
	private ArrayList			m_unresolvedAssemblies;
}
/// <summary>
/// Keeps per-instance tables of XPath documents and navigators; both exist from construction on.
/// </summary>
public class XMLDocParser : MarshalByRefObject
{
	public XMLDocParser()
    {
		if (m_XPathDocuments == null)
		{
			m_XPathDocuments = new Hashtable();
		}

		if (m_XPathNavigators == null)
		{
			m_XPathNavigators = new Hashtable();
		}
    }

	public override object InitializeLifetimeService()
	{
		return null;
	}
	
	private Hashtable			m_XPathDocuments;
	private Hashtable			m_XPathNavigators;
	private static bool			firstParam = true;
};

/// <summary>
/// Raised by Vee2NetEvent.AddToEvent when the bridge source cannot be written or compiled; the
/// message is the bridge class name and the inner exception holds the cause.
/// </summary>
[Serializable]
public class CreateDelegateBridgeException : ApplicationException
{
	public CreateDelegateBridgeException(string message, Exception inner) : base(message, inner)
	{
	}

	public CreateDelegateBridgeException(string message) : base(message)
	{
	}

	public CreateDelegateBridgeException() : base()
	{
	}
};

/// <summary>
/// Raised when the compiled bridge cannot be loaded, created or bound to delegates; its message is
/// also the bridge class name.
/// </summary>
[Serializable]
public class InstantiateDelegateBridgeException : ApplicationException
{
	public InstantiateDelegateBridgeException(string message, Exception inner) : base(message, inner)
	{
	}

	public InstantiateDelegateBridgeException(string message) : base(message)
	{
	}

	public InstantiateDelegateBridgeException() : base()
	{
	}
};
/// <summary>
/// Writes C# source for one bridge class and compiles it. delegateTypes and eventNames are parallel
/// lists: entry i of each describes the same event.
/// </summary>
internal class DelegateBridgeAssemblyGenerator
{
	public DelegateBridgeAssemblyGenerator(string veeRunAssemblyPath, string assemblyVersion, string delegateBridgeClassName, string sourceFileName, string compiledFileName, Assembly sourceTypeAssembly, ArrayList delegateTypes, ArrayList eventNames)
	{
		m_veeRunAssemblyPath = veeRunAssemblyPath;
		m_assemblyVersion = assemblyVersion;
		m_sourceTypeAssembly = sourceTypeAssembly;
		m_delegateTypes = delegateTypes;
		m_eventNames = eventNames;
		m_delegateBridgeClassName = delegateBridgeClassName;
		m_sourceFileName = sourceFileName;
		m_compiledFileName = compiledFileName;
	}

	public Exception GenerateException
	{
		get
		{
			return m_exception;
		}
	}

	/// <summary>
	/// Writes the bridge class to the source file and compiles it into the compiled file. The
	/// bridge has a method DelegateFunc_ plus the event name for each delegate type, which hands the
	/// event and its arguments to the host. Returns false, keeping the exception, when that fails.
	/// </summary>
	public bool Generate()
	{
		try
		{
			CodeDomProvider provider = CodeDomProvider.CreateProvider("CSharp");
			StringBuilder source = new StringBuilder();

			// The bridge assembly carries the version passed in, which AddToEvent takes from the
			// executing assembly.
			source.AppendFormat("[assembly: System.Reflection.AssemblyVersion(\"{0}\")]\n", m_assemblyVersion);
			source.AppendFormat("public class {0}\n{{\n", m_delegateBridgeClassName);
			// The generated constructor takes (object, IntPtr), which InstantiateDelegateBridge
			// supplies as m_managed2Vee and the port.
			source.Append("\tprivate Managed2Vee m_managed2Vee;\n\tprivate System.IntPtr m_idNPort;\n");
			source.AppendFormat("\tpublic {0}(object managed2Vee, System.IntPtr idNPort)\n\t{{\n", m_delegateBridgeClassName);
			source.Append("\t\tm_managed2Vee = (Managed2Vee)managed2Vee;\n\t\tm_idNPort = idNPort;\n\t}\n");

			// For an event Click of type EventHandler this emits: public void
			// DelegateFunc_Click(object p0, System.EventArgs p1) {
			// m_managed2Vee.CallEventHandler(m_idNPort, "Click", new object[] { p0, p1 }); }.
			for (int i=0; i<m_delegateTypes.Count; i++)
			{
				MethodInfo invoke = ((Type)m_delegateTypes[i]).GetMethod("Invoke");
				ParameterInfo[] parameterInfos = invoke.GetParameters();
				string[] parameters = new string[parameterInfos.Length];
				string[] arguments = new string[parameters.Length];

				for (int j=0; j<parameters.Length; j++)
				{
					ParameterInfo parameter = parameterInfos[j];
					// For a by-ref parameter the element type is named and "ref" is prepended,
					// since CodeTypeReference prints only the element type.
					Type parameterType = parameter.ParameterType.IsByRef ? parameter.ParameterType.GetElementType() : parameter.ParameterType;

					arguments[j] = "p" + j;
					parameters[j] = (parameter.ParameterType.IsByRef ? "ref " : "") + provider.GetTypeOutput(new CodeTypeReference(parameterType)) + " " + arguments[j];
				}

				// Arguments are passed positionally as p0, p1 and so on, in the delegate's
				// parameter order.
				string call = String.Format("m_managed2Vee.CallEventHandler(m_idNPort, \"{0}\", new object[] {{ {1} }})", m_eventNames[i], String.Join(", ", arguments));

				if (invoke.ReturnType == typeof(void))
				{
					source.AppendFormat("\tpublic void DelegateFunc_{0}({1})\n\t{{\n\t\t{2};\n\t}}\n", m_eventNames[i], String.Join(", ", parameters), call);
				}
				else
				{
					string returnType = provider.GetTypeOutput(new CodeTypeReference(invoke.ReturnType));

					// For a delegate returning int this emits return
					// (int)m_managed2Vee.CallEventHandler(...), so the host's result is cast to
					// the delegate's return type.
					source.AppendFormat("\tpublic {0} DelegateFunc_{1}({2})\n\t{{\n\t\treturn ({0}){3};\n\t}}\n", returnType, m_eventNames[i], String.Join(", ", parameters), call);
				}
			}
			source.Append("}\n");
			File.WriteAllText(m_sourceFileName, source.ToString());

			// The bridge refers to Managed2Vee and to the event's argument types, so the compile
			// references the veeRun assembly, the source type's assembly and System.dll.
			CompilerParameters compilerParameters = new CompilerParameters(new string[] { m_veeRunAssemblyPath, m_sourceTypeAssembly.Location, "System.dll" }, m_compiledFileName);
			CompilerResults results = provider.CompileAssemblyFromFile(compilerParameters, m_sourceFileName);

			// Only the first compiler error becomes the exception message; the catch below stores
			// it in m_exception and Generate returns false.
			if (results.Errors.HasErrors)
			{
				throw new ApplicationException(results.Errors[0].ToString());
			}

			return true;
		}
		catch (Exception e)
		{
			m_exception = e;
			return false;
		}
	}

	private string				m_veeRunAssemblyPath;
	private string				m_assemblyVersion;
	private System.Reflection.Assembly m_sourceTypeAssembly;
	private System.Collections.ArrayList m_delegateTypes;
	private System.Collections.ArrayList m_eventNames;
	private string				m_delegateBridgeClassName;
	private string				m_sourceFileName;
	private string				m_compiledFileName;
	private Exception			m_exception;
};

/// <summary>
/// Connects the host to events of one .NET object through a generated bridge and disconnects it
/// again; each instance handles one AddToEvent call at a time, as its fields keep only the latest
/// connection.
/// </summary>
public class Vee2NetEvent : MarshalByRefObject
{
	public Vee2NetEvent(Object managed2Vee, string veeRunAssemblyPath)
	{
		m_managed2Vee = managed2Vee;
		m_veeRunAssemblyPath = veeRunAssemblyPath;
	}

	public override object InitializeLifetimeService()
	{
		return null;
	}

	public string GeneratedAssemblyFile
	{
		get
		{
			return m_compiledFileName;
		}
	}
	
	/// <summary>
	/// The counterpart of RemoveFromEvent: adds to each event that a user function names a
	/// delegate of a generated bridge, which hands the event to the host's port idNPort. The source
	/// object and its declared type are resolved here, in this object's domain.
	/// </summary>
	public int AddToEvent(IntPtr pDeclaredTypeIntPtr, IntPtr pUnkIntPtr, IntPtr idNPort, string[] userFuncNames)
	{
		// pUnkIntPtr is a COM IUnknown for the source object; its runtime type is used unless a
		// declared type is given.
		Object sourceObject = Marshal.GetObjectForIUnknown(pUnkIntPtr);
		Type sourceType = sourceObject.GetType();

		// A nonzero pDeclaredTypeIntPtr is a GCHandle to a Type, which then replaces the runtime
		// type for looking up events.
		if (pDeclaredTypeIntPtr != System.IntPtr.Zero)
		{
			GCHandle gcH = (GCHandle)pDeclaredTypeIntPtr;

			sourceType = (Type)gcH.Target;
		}

		// These fields are what RemoveFromEvent uses later, so they are kept before the bridge is
		// built.
		m_sourceType = sourceType;
		m_sourceObject = sourceObject;
		m_idNPortIntPtr = idNPort;
		m_userFuncNames = userFuncNames;

		// events stays parallel to userFuncNames and keeps null for names with no matching event,
		// while delegateTypes and eventNames hold only the events found.
		EventInfo[] events = new EventInfo [userFuncNames.Length];
		ArrayList delegateTypes = new ArrayList();
		ArrayList eventNames = new ArrayList();

		for (int i=0; i<userFuncNames.Length; i++)
		{
			// The event name is everything after the first underscore, e.g. "button1_Click" gives
			// "Click"; a name without an underscore is used whole, since IndexOf returns -1.
			string eventName = userFuncNames[i].Substring(userFuncNames[i].IndexOf('_') + 1);

			events[i] = sourceType.GetEvent(eventName);
			if (events[i] != null)
			{
				delegateTypes.Add(events[i].EventHandlerType);
				eventNames.Add(eventName);
			}
		}

		// The bridge is compiled into the domain's base folder, where Assembly.Load finds it by the
		// name of its class.
		m_delegateBridgeClassName = "DelegateBridge" + Guid.NewGuid().ToString("N");
		m_sourceFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, m_delegateBridgeClassName + ".cs");
		m_compiledFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, m_delegateBridgeClassName + ".dll");

		// The GUID in "N" format is 32 hex digits without hyphens, so the class name is a valid
		// identifier that differs on every call.
		DelegateBridgeAssemblyGenerator generator = new DelegateBridgeAssemblyGenerator(m_veeRunAssemblyPath, Assembly.GetExecutingAssembly().GetName().Version.ToString(),
			m_delegateBridgeClassName, m_sourceFileName, m_compiledFileName, sourceType.Assembly, delegateTypes, eventNames);

		if (!generator.Generate())
		{
			throw new CreateDelegateBridgeException(m_delegateBridgeClassName, generator.GenerateException);
		}

		Delegate[] eventDelegates;

		try
		{
			eventDelegates = InstantiateDelegateBridge(delegateTypes, eventNames);
		}
		catch (Exception e)
		{
			throw new InstantiateDelegateBridgeException(m_delegateBridgeClassName, e);
		}

		m_delegates = new Delegate [userFuncNames.Length];
		// j walks the compact eventDelegates list while i walks userFuncNames, so m_delegates[i]
		// lines up with userFuncNames[i] and stays null where no event was found.
		for (int i=0, j=0; i<userFuncNames.Length; i++)
		{
			if (events[i] != null)
			{
				m_delegates[i] = eventDelegates[j++];
				events[i].AddEventHandler(sourceObject, m_delegates[i]);
			}
		}

		return 1;
	}

	/// <summary>
	/// Re-derives each event name the same way AddToEvent did and removes the delegate stored at
	/// the same index. Returns 0 when no earlier AddToEvent stored the source, and 1 otherwise.
	/// </summary>
	public int RemoveFromEvent()
	{
		if (m_sourceType != null && m_sourceObject != null && m_userFuncNames != null)
		{
			for (int i=0; i<m_userFuncNames.Length; i++)
			{
				string userFuncName = m_userFuncNames[i];
				string eventName = userFuncName.Substring(userFuncName.IndexOf('_') + 1);
		 
				EventInfo evt = m_sourceType.GetEvent(eventName);

				if (evt != null)
				{
					evt.RemoveEventHandler(m_sourceObject, m_delegates[i]);
				}
			}

			return 1;
		}

		return 0;
	}

	/// <summary>
	/// Assembly.Load finds the bridge by its simple name, which equals the class name because the
	/// compiled file is named after the class.
	/// </summary>
	private Delegate[] InstantiateDelegateBridge(ArrayList delegateTypes, ArrayList eventNames)
	{
		Assembly assembly = Assembly.Load(m_delegateBridgeClassName);
		Object[] args = new Object [2];

		args[0] = m_managed2Vee;
		args[1] = m_idNPortIntPtr;

		// The two arguments match the generated constructor; ignoreCase is true.
		Object delegateBridge = assembly.CreateInstance(m_delegateBridgeClassName, true, BindingFlags.CreateInstance, null, args, null, null);
		Delegate[] eventDelegates = new Delegate [delegateTypes.Count];

		for (int i=0; i<delegateTypes.Count; i++)
		{
			string delegateFuncName = "DelegateFunc_" + eventNames[i];

			// Each delegate binds to DelegateFunc_ plus the event name on the bridge instance, in
			// the same order as delegateTypes.
			eventDelegates[i] = Delegate.CreateDelegate((Type)delegateTypes[i], delegateBridge, delegateFuncName);

			if (eventDelegates[i] == null)
			{
				throw new ApplicationException();
			}
		}

		return eventDelegates;
	}

	private Object	m_managed2Vee;
	private string	m_veeRunAssemblyPath;
	private Type	m_sourceType;
	private Object	m_sourceObject;		
	private IntPtr	m_idNPortIntPtr;		
	private Delegate[] m_delegates;
	private string[]   m_userFuncNames;
	private string				m_delegateBridgeClassName;
	private string				m_sourceFileName;
	private string				m_compiledFileName;
};
public partial class Vee2Net : MarshalByRefObject
{
	/// <summary>
	/// Vee2Net is the host's entry object; it keeps the host-side managed2Vee object and the veeRun
	/// assembly path, and passes both to each Vee2NetEvent it creates.
	/// </summary>
	public Vee2Net(Object managed2Vee, string veeRunAssemblyPath)
	{
		m_managed2Vee = managed2Vee;
		m_veeRunAssemblyPath = veeRunAssemblyPath;
		m_reflector = null;
	}

	public override object InitializeLifetimeService()
	{
		return null;
	}

	/// <summary>
	/// Creates the reflector on first use and returns that same instance afterwards;
	/// GetXMLDocParser does the same for the parser.
	/// </summary>
	public AssemblyReflector GetAssemblyReflector()
	{
		if (m_reflector == null)
		{
			m_reflector = new AssemblyReflector();
		}

		return m_reflector;
	}

	public XMLDocParser GetXMLDocParser()
	{
		if (m_xmlParser == null)
		{
			m_xmlParser = new XMLDocParser();
		}

		return m_xmlParser;
	}

	/// <summary>
	/// Each call returns a new event object, so every event connection keeps its own state.
	/// </summary>
	public Vee2NetEvent CreateVee2NetEvent()
	{
		return new Vee2NetEvent(m_managed2Vee, m_veeRunAssemblyPath);
	}


	/// <summary>
	/// args point to native VARIANTs; only the first numInArgs become constructor arguments. The
	/// returned IUnknown pointer carries a reference the caller must release.
	/// </summary>
	public IntPtr CreateInstance(string assemblyName, string className, IntPtr [] args, int numInArgs)
	{
		object[] objectArray = new object[numInArgs];

		for (int i=0; i<numInArgs; i++)
		{
			objectArray[i] = Marshal.GetObjectForNativeVariant(args[i]);
		}

		// Type names are matched ignoring case, and the object is created in the current domain.
		IntPtr pRetUnk = Marshal.GetIUnknownForObject(AppDomain.CurrentDomain.CreateInstanceAndUnwrap(assemblyName, className, true, BindingFlags.Default, null, objectArray, null, null, null));
		
		return pRetUnk;
	}

	/// <summary>
	/// Selects the type used for reflection, then passes it with the object's runtime type to
	/// HandleInvokeMember; wFlags, the return VARIANT pointer and the return type name are handed
	/// through by reference.
	/// </summary>
	public void InvokeMember(IntPtr pDeclaredTypeIntPtr, String reflectionTypeName, IntPtr pUnkIntPtr, IntPtr pDispIntPtr, ref short wFlags, String memberName, IntPtr[] args, int numInArgs, int numOutArgs,
		ref IntPtr varReturnIntPtr, ref string pReturnTypeName)
	{
		// prepare the source object
		Object pObj;
		Type pDeclaredType = null;
		Type pReflectionType = null;

		if (pDeclaredTypeIntPtr != System.IntPtr.Zero)
		{
			GCHandle gcH = (GCHandle)pDeclaredTypeIntPtr;

			pDeclaredType = (Type)gcH.Target;
		}
		
		// Type.GetType is told not to throw and to ignore case, so an unknown name leaves
		// pReflectionType null.
		if (reflectionTypeName != null && reflectionTypeName != String.Empty)
		{
			pReflectionType = Type.GetType(reflectionTypeName, false, true);
		}
		
		// The IUnknown pointer is preferred over the IDispatch pointer; if both are zero the
		// method returns without touching the outputs.
		if (pUnkIntPtr != System.IntPtr.Zero)
		{          
			pObj = Marshal.GetObjectForIUnknown(pUnkIntPtr);
		}
		else if (pDispIntPtr != System.IntPtr.Zero)
		{               
			pObj = Marshal.GetObjectForIUnknown(pDispIntPtr);
		}
		else return;

		// Priority: declared type from the GCHandle, then the named reflection type but only for
		// COM objects, then the runtime type.
		Type realType = pObj.GetType();
		Type type;

		// establish the proper type to be used for invoking the member
		if (pDeclaredType != null)
		{
			type = pDeclaredType;
		}
		else if (pReflectionType != null && Marshal.IsComObject(pObj))
		{
			type = pReflectionType;
		}
		else // pDeclaredType == null, use the object's type
		{
			type = realType;
		}
		
		// perform the invocation, using the re-determined type
		HandleInvokeMember(type, realType, pObj, ref wFlags, memberName, args, numInArgs, numOutArgs, ref varReturnIntPtr, ref pReturnTypeName);
	}

	/// <summary>
	/// Turns a Type held by a GCHandle into a COM IUnknown, which InvokeStaticMember can take back
	/// as a Type.
	/// </summary>
	public IntPtr GetIUnknownFromType(IntPtr pTypeIntPtr)
	{
		GCHandle gcH = (GCHandle)pTypeIntPtr;
		Type type = (Type)gcH.Target;
		IntPtr pRetIUnk = Marshal.GetIUnknownForObject(type);

		return pRetIUnk;
	}
		
	/// <summary>
	/// Static calls pass a null target object and use the Type as both declared and runtime type.
	/// </summary>
	public void InvokeStaticMember(IntPtr pUnkTypeIntPtr, ref short wFlags, String memberName, IntPtr[] args, int numInArgs, int numOutArgs, ref IntPtr varReturnIntPtr, ref string pReturnTypeName)
	{           
		// prepare the source object
		Object pRefObj = Marshal.GetObjectForIUnknown(pUnkTypeIntPtr);

		// If the IUnknown does not wrap a Type, nothing is invoked and the outputs are left
		// unchanged.
		Type pRefType = pRefObj as Type;
		
		if (pRefType != null)
		{               
			// perform the invocation, using the re-determined type
			HandleInvokeMember(pRefType, pRefType, null, ref wFlags, memberName, args, numInArgs, numOutArgs, ref varReturnIntPtr, ref pReturnTypeName);
		}
	}
		
	/// <summary>
	/// Returns 1 for non-array primitives, String, Decimal, DateTime and Object, and 0 otherwise;
	/// e.g. double gives 1, int[] or Guid gives 0.
	/// </summary>
	public int IsConvertToClrTypeSupported(IntPtr clrTypeIUnkIntPtr)
	{
		Type type = (Type) Marshal.GetObjectForIUnknown(clrTypeIUnkIntPtr);

		if (type.IsArray || (!type.IsPrimitive && !type.Equals(typeof(System.String)) && !type.Equals(typeof(System.Decimal)) && !type.Equals(typeof(System.DateTime))
			 && !type.Equals(typeof(System.Object))))
		{
			return 0;
		}
		else
		{
			return 1;
		}
	}

	/// <summary>
	/// Converts a VARIANT to the CLR type given as an IUnknown for a Type, element by element for
	/// arrays, and returns an IUnknown for the result that the caller must release.
	/// </summary>
	public IntPtr ConvertToClrType(IntPtr clrTypeIUnkIntPtr, IntPtr vFromIntPtr)
	{
		object fromObject = Marshal.GetObjectForNativeVariant(vFromIntPtr);

		Type type = (Type) Marshal.GetObjectForIUnknown(clrTypeIUnkIntPtr);

		object toObject;

		// For an array source, type is the element type of the result, which gets the same rank
		// and lengths as the source.
		if (fromObject.GetType().IsArray)
		{
			Array fromArray = (Array) fromObject;
			int rank = fromArray.Rank;

			// arrayLength is the product of all lengths; an empty dimension makes it 0 and the
			// result is an empty array.
			int[] lengths = new int[rank];

			int arrayLength = 1;
			int index = 0;

			while (index < rank)
			{
				lengths[index] = fromArray.GetLength(index);
				arrayLength *= lengths[index];
				index++;
			}

			toObject = Array.CreateInstance(type, lengths);

			int[] indices = new int[rank];

			int flatIndex = 0;
			
			while (flatIndex < arrayLength)
			{
				// The flat index is split with the first dimension varying fastest: for a 2x3
				// array, flat index 4 gives 4%2=0, then 2%3=2, so indices [0,2].
				int temp = flatIndex;

				index = 0;
				
				while (index < rank)
				{
					int length = fromArray.GetLength(index);

					indices[index] = temp % length;
					
					temp /= length;

					index++;
				}

				// A double element bound for a DateTime array is read as host time; other elements
				// go through Convert.ChangeType, which throws when no conversion exists.
				if (Type.GetTypeCode(type) == System.TypeCode.DateTime && Type.GetTypeCode(fromArray.GetType().GetElementType()) == System.TypeCode.Double)
				{
					object data = VeeTimeToDotNetTime(fromArray.GetValue(indices));
					((Array) toObject).SetValue(data, indices);
				}
				else
				{
					((Array) toObject).SetValue(Convert.ChangeType(fromArray.GetValue(indices), type), indices);
				}

				flatIndex++;
			}
		}
		else
		{
			// The same double-to-DateTime rule applies to a single value.
			if (Type.GetTypeCode(type) == System.TypeCode.DateTime && Type.GetTypeCode(fromObject.GetType()) == System.TypeCode.Double)
			{
				toObject = VeeTimeToDotNetTime(fromObject);
			}
			else
			{
				toObject = Convert.ChangeType(fromObject, type);
			}
		}

		IntPtr pRetUnk = Marshal.GetIUnknownForObject(toObject);

		return pRetUnk;
	}

	/// <summary>
	/// Invokes the first method in mis whose parameter count is numInArgs and whose parameter types
	/// equal types, allowing a by-ref parameter to match its element type. It sets ppRetObj and
	/// ppReturnType, or throws MissingMemberException when nothing matches.
	/// </summary>
	private void BindCustom(MemberInfo[] mis, Object pObj, int numInArgs, Type[] types, Object[] @params, ref Object ppRetObj, ref Type ppReturnType)
	{            
		bool typeFound = false;
		
		for (int i=0; i<mis.Length; i++)
		{
			if (mis[i].MemberType != MemberTypes.Method)
			{
				continue;
			}
			
			MethodInfo method = (MethodInfo) mis[i];
			ParameterInfo[] pis = method.GetParameters();

			// A method whose parameter count differs is skipped before its types are compared.
			if (pis == null || pis.Length != numInArgs)
			{
				continue;
			}
			
			// A parameterless method matches a call with no arguments, where the loop below never runs.
			typeFound = (numInArgs == 0);

			for (int j=0; j<numInArgs; j++)
			{
				Type paraType = pis[j].ParameterType;

				// typeFound is set only when the last parameter matches, so it is true exactly
				// when every parameter matched.
				if (paraType.Equals(types[j]))
				{
					if (j == numInArgs-1)
					{
						typeFound = true;
					}
					
					continue;
				}
				
				// params may be defined ByRef in the type library, but declared
				// as normal params in Vee.
				if (paraType.IsByRef && paraType.HasElementType && paraType.GetElementType().Equals(types[j]))
				{
					if (j == numInArgs-1)
					{
						typeFound = true;
					}
					continue;
				}

				// we found a mismatch
				break;
			}

			if (!typeFound)
			{
				continue;
			}
			
			// if we've gotten this far, we've got a method candidate to be matched.
			ppRetObj = method.Invoke(pObj, @params);
			ppReturnType = method.ReturnType;
			
			break;
		}

		if (!typeFound)
		{
			throw new MissingMemberException();
		}
	}

	/// <summary>
	/// True only for Boolean, Byte, Double, Int16, Int32, Single and String.
	/// </summary>
	[return : MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	private bool IsDataTypeSupportedByVEE(Type type)
	{
		if (!type.Equals(typeof(System.Boolean)) && !type.Equals(typeof(System.Byte)) && !type.Equals(typeof(System.Double))
			&& !type.Equals(typeof(System.Int16)) && !type.Equals(typeof(System.Int32)) && !type.Equals(typeof(System.Single)) && !type.Equals(typeof(System.String)))
		{
			return false;
		}
		else
		{
			return true;
		}
	}

	/// <summary>
	/// from is seconds with a two-day offset against DateTime's tick zero; Convert rounds a
	/// fractional value to the nearest whole second.
	/// </summary>
	private Object VeeTimeToDotNetTime(Object from)
	{
		Int64 seconds = (Int64) Convert.ChangeType(from, typeof(Int64));
		// Ticks are 100 ns, so seconds are scaled by 10,000,000: 172800 seconds (two days) gives
		// tick 0, the DateTime minimum, and 172801 gives 10,000,000 ticks.
		return new DateTime((seconds-2*m_secondsPerDay)*10000000);
	}

    private AssemblyReflector m_reflector;
    private XMLDocParser m_xmlParser;

	private Object m_managed2Vee;
	private string m_veeRunAssemblyPath;

	/// <summary>
	/// Public members matched without regard to case, for instance and static lookups.
	/// </summary>
	const BindingFlags m_instanceBindingFlags = BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance;
	const BindingFlags m_staticBindingFlags = BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Static;
	const int m_secondsPerDay = 60*60*24;
}
/// <summary>
/// Returns 0 when the Module call completes and 1 when it throws; the exception itself is
/// swallowed.
/// </summary>
public class ManagedWrapper
{
	public static int minitialize ()
	{
		int retval = 0;
		try
		{
			Module.__crt_dll_initialize ();
		}
		catch (System.Exception )
		{
			retval = 1;
		}

		return retval;
	}
	public static int mterminate ()
	{
		int retval = 0;
		try
		{
			Module.__crt_dll_terminate ();
		}
		catch (System.Exception )
		{
			retval = 1;
		}

		return retval;
	}
}
/// <summary>
/// The values are distinct bits, so they can be combined with OR, e.g. IsNested | IsStruct is 24.
/// </summary>
public enum TypeKind
{
	IsNested = 16,
	IsStruct = 8,
	IsInterface = 4,
	IsEnum = 2,
	IsClass = 1,
}
