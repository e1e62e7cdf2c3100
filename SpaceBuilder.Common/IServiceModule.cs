/*
 * Contract for pluggable modules that are given a ServiceEventManager and their own XML
 * configuration element through Init.
 */
using System.Xml.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// 在xml configuration里描述该module的参数(以方便以后修改)
    /// </summary>
    public interface IServiceModule
    {
        
        void Init(ServiceEventManager em, XElement xElement);

    }
}
