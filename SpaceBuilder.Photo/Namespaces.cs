// Namespaces that the photo files import and that hold nothing the files need.

namespace SpaceBuilder.Framework
{
}

namespace SpaceBuilder.Utility
{
}
