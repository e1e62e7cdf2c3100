// Namespaces that 011's files import and that hold nothing the files need.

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
