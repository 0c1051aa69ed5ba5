// Namespaces that Gateway.cs and SANServer.cs import and take nothing from.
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
