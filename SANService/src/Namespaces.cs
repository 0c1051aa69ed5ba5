// Namespaces that the first commit imports and takes nothing from (024 Gateway.cs, SANServer.cs).
namespace IxmeZo.Utility.SANConfig.ConfigLoadPattern
{
}

namespace IxmeZo.Utility.SANConfig.SANI
{
}

namespace Crrntl.LicenseServer
{
}

namespace SMConfig
{
}
