// Stand-in for Blazorise.TreeView: TreeView<TNode>; clicking a node selects it, clicking its toggle expands it (children asked for lazily).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazorise.TreeView;

public class TreeView<TNode> : BaseComponent
{
    [Parameter] public IEnumerable<TNode> Nodes { get; set; }
    [Parameter] public Func<TNode, IEnumerable<TNode>> GetChildNodes { get; set; }
    [Parameter] public Func<TNode, bool> HasChildNodes { get; set; }
    [Parameter] public TNode SelectedNode { get; set; }
    [Parameter] public EventCallback<TNode> SelectedNodeChanged { get; set; }
    [Parameter] public IList<TNode> ExpandedNodes { get; set; }
    [Parameter] public EventCallback<IList<TNode>> ExpandedNodesChanged { get; set; }
    [Parameter] public RenderFragment<TNode> NodeContent { get; set; }

    private TNode selected;
    private TNode lastSelectedParameter;
    private IList<TNode> expanded = new List<TNode>();
    private IList<TNode> lastExpandedParameter;

    protected override void OnParametersSet()
    {
        if (!EqualityComparer<TNode>.Default.Equals(SelectedNode, lastSelectedParameter))
            selected = lastSelectedParameter = SelectedNode;
        if (!ReferenceEquals(ExpandedNodes, lastExpandedParameter))
        {
            lastExpandedParameter = ExpandedNodes;
            expanded = ExpandedNodes ?? new List<TNode>();
        }
    }

    private bool hasChildren(TNode node) => HasChildNodes != null ? HasChildNodes(node) : GetChildNodes?.Invoke(node)?.Any() == true;

    private async Task select(TNode node)
    {
        selected = node;
        await SelectedNodeChanged.InvokeAsync(node);
    }

    private async Task toggle(TNode node)
    {
        var list = new List<TNode>(expanded);
        if (!list.Remove(node)) list.Add(node);
        expanded = list;
        await ExpandedNodesChanged.InvokeAsync(list);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        AddRootAttributes(b, 1, "b-tree-view");
        renderNodes(b, Nodes);
        b.CloseElement();
    }

    private void renderNodes(RenderTreeBuilder b, IEnumerable<TNode> nodes)
    {
        b.OpenRegion(4);
        b.OpenElement(0, "ul");
        b.AddAttribute(1, "class", "b-tree-view-list");
        foreach (var node in nodes ?? Enumerable.Empty<TNode>())
        {
            var isExpanded = expanded.Contains(node);
            var children = hasChildren(node);
            b.OpenElement(2, "li");
            b.SetKey(node);
            b.AddAttribute(3, "class", "b-tree-view-node");
            b.OpenElement(4, "span");
            b.AddAttribute(5, "class", Classes("b-tree-view-toggle", children ? null : "invisible"));
            if (children)
            {
                b.AddAttribute(6, "role", "button");
                b.AddAttribute(7, "aria-expanded", isExpanded ? "true" : "false");
                b.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => toggle(node)));
            }
            b.AddContent(9, isExpanded ? "▾" : "▸");
            b.CloseElement();
            b.OpenElement(10, "span");
            var isSelected = EqualityComparer<TNode>.Default.Equals(node, selected);
            b.AddAttribute(11, "class", Classes("b-tree-view-node-content", isSelected ? "selected" : null));
            b.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => select(node)));
            if (NodeContent != null) b.AddContent(13, NodeContent(node));
            else b.AddContent(14, node?.ToString());
            b.CloseElement();
            // Children are asked for only while the node is expanded.
            if (children && isExpanded) renderNodes(b, GetChildNodes?.Invoke(node));
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseRegion();
    }
}
