// Namespaces that the share files import and that hold nothing the files need.

namespace SpaceBuilder.Service
{
}

namespace SpaceBuilder.Utility
{
}
