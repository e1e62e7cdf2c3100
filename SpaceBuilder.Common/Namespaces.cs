// Namespaces that this assembly's files import and that hold nothing the files need.

namespace SpaceBuilder.BaseProvider
{
}

namespace SpaceBuilder.Client
{
}

namespace SpaceBuilder.Common.Collections
{
}

namespace SpaceBuilder.DataProviderFactory
{
}

namespace SpaceBuilder.Framework
{
}

namespace SpaceBuilder.Menu
{
}

namespace SpaceBuilder.ServiceProvider
{
}

namespace SpaceBuilder.Utility
{
}

namespace MiroVel.VCard
{
}
