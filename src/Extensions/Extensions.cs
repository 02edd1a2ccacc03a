// RectangleProfileHelper.cs imports this namespace, but none of its calls reaches a member of it, so it holds no types.
namespace QuavoVan.Common.Extensions
{
}
