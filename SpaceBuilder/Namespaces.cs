// Namespaces that the site's files import and that hold nothing the files need.

namespace SpaceBuilder.Framework
{
}

namespace SpaceBuilder.Search
{
}

namespace SpaceBuilder.Utility
{
}

namespace SpaceBuilder.Common.Web
{
}

namespace SpaceBuilder.Club.Entities
{
}

namespace SpaceBuilder.Framework.Entities
{
}

namespace SpaceBuilder.Framework.Services
{
}

namespace SpaceBuilder.Utility.Extensions
{
}

namespace SpaceBuilder.Vote.Entities
{
}

namespace SpaceBuilder.Vote.Services
{
}
