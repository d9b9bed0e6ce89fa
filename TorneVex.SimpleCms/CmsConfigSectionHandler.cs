/*
 * Passes the raw configuration XML node to CmsSettings.getSettings and returns the settings object
 * it builds.
 */
using System.Configuration;
using System.Xml;
namespace TorneVex.SimpleCms
{
	public class CmsConfigSectionHandler: IConfigurationSectionHandler
	{
	    public object Create(object parent, object configContext, XmlNode section)
		{
			return CmsSettings.getSettings(section);
		}
	}
}
