/*
 * Picks the IIS helper for the installed IIS version, which the parameterless Create reads from
 * the registry.
 */
using System;
using Microsoft.Win32;

namespace Extractor
{
public static class IISHelperClass 
{
	/// <summary>
	/// Versions above 6 get the IIS 7 helper; 6 and below, including 0, get the IIS 6 one.
	/// </summary>
	public static IISHelper Create(int iIISMajorVersion)
	{
		if(iIISMajorVersion > 6)
			return CreateIIS7Helper();
		else
			return CreateIIS6Helper();
	}
	
	private static IISHelper CreateIIS7Helper() 
        {			
			return new IIS7Helper();
	}

	private static IISHelper CreateIIS6Helper() 
        {			
			return new IIS6Helper();
	}
	public static IISHelper Create()
	{
		return Create(GetIISMajor());
	}
	
	/// <summary>
	/// Throws when the InetStp key is absent.
	/// </summary>
	private static int GetIISMajor()
	{
		using (RegistryKey infKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp"))
		{
			if (infKey == null)
			{
			    throw new ApplicationException("Can't detect IIS install.");
			}
			
			return int.Parse(infKey.GetValue("MajorVersion").ToString());
		}
	}
}
}
