/*
 * Two small types: a host keeping a static proxy slot and an address string decoded once at type
 * load, and a converter bound to the StrobeStates enumeration.
 */
using MLPROXYLib;
using System;

public sealed class ProxyHost
{
	//PRIVATE FIELDS
	private static CoMLProxyClass? _proxy;
	private static readonly string _apiAddress = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String("aHR0cDovL21sYXBpLnN0cmVhbXNiYXNlLnR2Ojg3OTAvYXBpLw=="));

	//PUBLIC CONSTRUCTORS
	public ProxyHost()
	{ }
}

public sealed class StrobeStateSource
	: EnumConverter
{
	//PUBLIC CONSTRUCTOR
	public StrobeStateSource()
	{
		enumType = typeof(SoldeNiaTools.Enums.StrobeStates);
	}
}
