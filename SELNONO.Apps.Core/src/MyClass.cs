/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
using HtmlAgilityPack;

namespace SELNONO.Apps.Core
{
	public class MyClass
	{
		public MyClass()
		{
		}
	}
}
