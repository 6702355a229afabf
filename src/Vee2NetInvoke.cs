using System;
using System.Reflection;
using System.Runtime.InteropServices;

public partial class Vee2Net
{
	/// <summary>
	/// Calls the member with the first numInArgs VARIANTs of args. wFlags is the COM dispatch kind:
	/// 1 method, 2 property get, 4 property put, 8 property put by reference. By-ref results go
	/// back into their VARIANTs when numOutArgs is above 0; the result goes into varReturnIntPtr,
	/// as data where the host holds its type as data, else as an object reference whose type name
	/// goes into pReturnTypeName.
	/// </summary>
	private void HandleInvokeMember(Type type, Type realType, Object pObj, ref short wFlags, String memberName, IntPtr[] args, int numInArgs, int numOutArgs,
		ref IntPtr varReturnIntPtr, ref string pReturnTypeName)
	{
		Object[] @params = new Object[numInArgs];
		Type[] types = new Type[numInArgs];

		for (int i=0; i<numInArgs; i++)
		{
			@params[i] = Marshal.GetObjectForNativeVariant(args[i]);
			types[i] = (@params[i] != null) ? @params[i].GetType() : typeof(Object);
		}

		BindingFlags lookupFlags = (pObj != null) ? m_instanceBindingFlags : m_staticBindingFlags;
		BindingFlags invokeFlags = lookupFlags;

		if ((wFlags & 1) != 0)
		{
			invokeFlags |= BindingFlags.InvokeMethod;
		}
		if ((wFlags & 2) != 0)
		{
			invokeFlags |= BindingFlags.GetProperty | BindingFlags.GetField;
		}
		if ((wFlags & 12) != 0)
		{
			invokeFlags |= BindingFlags.SetProperty | BindingFlags.SetField;
		}

		if (realType != type && type.GetMember(memberName, lookupFlags).Length == 0)
		{
			type = realType;
		}

		Object ppRetObj = null;
		Type ppReturnType = null;

		try
		{
			ppRetObj = type.InvokeMember(memberName, invokeFlags, null, pObj, @params);
		}
		catch (MissingMethodException)
		{
			BindCustom(type.GetMember(memberName, lookupFlags), pObj, numInArgs, types, @params, ref ppRetObj, ref ppReturnType);
		}

		if (numOutArgs > 0)
		{
			for (int i=0; i<numInArgs; i++)
			{
				Marshal.GetNativeVariantForObject(@params[i], args[i]);
			}
		}

		if (ppRetObj != null)
		{
			if (IsDataTypeSupportedByVEE(ppRetObj.GetType()))
			{
				Marshal.GetNativeVariantForObject(ppRetObj, varReturnIntPtr);
			}
			else
			{
				Marshal.GetNativeVariantForObject(new UnknownWrapper(ppRetObj), varReturnIntPtr);
				pReturnTypeName = ppRetObj.GetType().AssemblyQualifiedName;
			}
		}
	}
}
