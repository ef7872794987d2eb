/*
 * A tree node for favorite operations, holding a type, a name, an optional operation and child
 * nodes. The JSON constructor takes the child list, so deserialization can fill Nodes even though
 * Nodes has no setter. DeepCopy rebuilds the whole subtree and copies each operation through its
 * own DeepCopy.
 */
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace BatchFiles.Models;

internal class FavoriteOperationNode
{
	public FavoriteOperationNodeType Type { get; set; } = FavoriteOperationNodeType.Node;

	public string Name { get; set; } = string.Empty;

	public ObservableCollection<FavoriteOperationNode> Nodes { get; } = new ObservableCollection<FavoriteOperationNode>();

	public FavoriteOperationNode()
	{
	}

	public FavoriteOperationNode(
	  FavoriteOperationNodeType type,
	  string name = "",
	  Operation? operation = null)
	{
		this.Type = type;
		this.Name = name;
		this.Operation = operation;
	}

	[JsonConstructor]
	public FavoriteOperationNode(ObservableCollection<FavoriteOperationNode> nodes) => this.Nodes = nodes;

	public Operation? Operation { get; set; }

	public FavoriteOperationNode DeepCopy()
	{
		FavoriteOperationNode node = new FavoriteOperationNode(this.Type, this.Name, this.Operation?.DeepCopy());
		foreach (FavoriteOperationNode favoriteOperationNode in this.Nodes)
			node.Nodes.Add(favoriteOperationNode.DeepCopy());
		return node;
	}
}
