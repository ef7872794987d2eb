/*
 * Tells a favorite-operation folder node apart from a plain node.
 */
namespace BatchFiles.Models;

enum FavoriteOperationNodeType
{
    NodeFolder,
    Node
}
