/// <summary>
/// The managed proxy of a host object, the carrier whose properties the host shows.
/// </summary>
internal unsafe class VeePropertyProxy
{
	public VeePropertyProxy(void* carrier)
	{
		m_carrier = carrier;
	}

	private void* m_carrier;
}
