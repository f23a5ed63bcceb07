/*
 * Write result of a node: None (0, the default), Success or Failed.
 */
using ReactiveUI;

namespace MViewer.WriteParameters;

public enum WriteNodeState
{
    None,
    Success,
    Failed
}
