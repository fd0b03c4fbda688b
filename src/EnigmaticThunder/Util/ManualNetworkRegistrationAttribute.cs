/*
 * Declares two empty marker attributes, each allowed only on an assembly and sharing one name
 * across two namespaces.
 */
using System;

namespace EnigmaticThunder.Util
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public class ManualNetworkRegistrationAttribute : Attribute
	{
	}
}

namespace R2API.Utils
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public class ManualNetworkRegistrationAttribute : Attribute
	{
	}
}
