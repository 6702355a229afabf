// Stand-in for the host program's runtime assembly: the Managed2Vee object through which the
// generated event bridges hand a .NET event to the host's user functions. This one prints the
// event on one line to stdout instead of running a user function.
using System;

public class Managed2Vee : MarshalByRefObject
{
	public object CallEventHandler(IntPtr idNPort, string eventName, object[] args)
	{
		Console.WriteLine("{0} from port {1}: {2}", eventName, idNPort, String.Join(", ", args));
		return null;
	}
}
