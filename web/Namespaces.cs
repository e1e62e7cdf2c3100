// Namespaces that the site's share files import and that hold nothing the files need.

namespace SpaceBuilder.Framework
{
}

namespace SpaceBuilder.Search
{
}

namespace SpaceBuilder.Utility
{
}
