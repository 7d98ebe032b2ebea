/*
 * Turns a change of focus path into focus-out and focus-in callbacks on nodes. HandleFocus first
 * replaces each node of the previous path with the last node of its Successor chain, then compares
 * that path with the command's path. The shared front of both paths is left alone. Nodes past it
 * in the old path get OnFocusOut, last node first, and nodes past it in the new path get OnFocusIn
 * in path order. needsRefresh is set when any callback returns true.
 */
#nullable enable
using System;
using System.Diagnostics;
using System.Linq;
using ALBELOR.UI.React;

namespace ALBELOR.UI.Manager;

internal class FocusManager
{
    private static readonly VNode[] EmptyPath = Array.Empty<VNode>();


    /// <summary>
    /// Counts how many leading entries both chains share, stopping at the first difference or at
    /// the shorter length.
    /// </summary>
    private static int GetMatchingFrontLength(VNode[] oldChain, VNode[] newChain)
    {
        var smallerLength = System.Math.Min(oldChain.Length, newChain.Length);
        var i = 0;
        // Example: old [A,B,C] and new [A,B,D] give 2, so only C is left and only D is entered;
        // identical chains give their full length and raise nothing.
        while (i < smallerLength && oldChain[i] == newChain[i])
        {
            i++;
        }

        return i;
    }

    private static bool GenerateFocusChangeEventsForVNodes(VNode[] oldChain, VNode[] newChain)
    {
        var matchingFront = GetMatchingFrontLength(oldChain, newChain);

        // Only nodes that have a handler are kept, so nodes without one are skipped silently.
        var outNodes = oldChain.Skip(matchingFront)
            .Where(n => n.OnFocusOut != null)
            .ToArray();

        var inNodes = newChain.Skip(matchingFront)
            .Where(n => n.OnFocusIn != null)
            .ToArray();

        // No handler on either side means nothing to call and no refresh.
        if (!outNodes.Any() && !inNodes.Any())
        {
            return false;
        }

        var result = false;

        // Old nodes are called in reverse path order, the last node of the old chain first; new
        // nodes are called in forward order below.
        foreach (var focusOut in Enumerable.Reverse(outNodes))
        {
            // A throwing callback is traced and skipped, so the remaining callbacks still run and
            // the failed one adds nothing to the result.
            try
            {
                result |= focusOut.OnFocusOut!();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"focusout error: {ex.Message}");
            }
        }

        foreach (var focusIn in inNodes)
        {
            try
            {
                result |= focusIn.OnFocusIn!();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"focusin error: {ex.Message}");
            }
        }

        return result;
    }

    internal static VNode[]? HandleFocus(Command cmd, VNode[]? currentFocusPath, out bool needsRefresh)
    {
        // Old nodes may have been replaced since focus was set, so each is followed to the end of
        // its Successor chain before comparing; a null path counts as empty.
        currentFocusPath = currentFocusPath?
            .Select(GetFinalSuccessor)
            .ToArray()
            ?? EmptyPath;
        needsRefresh = false;

        // A command without a node path is treated as focus moving to nothing, so every old node
        // gets focus-out.
        var newFocus = cmd.NodePath ?? EmptyPath;
        if (GenerateFocusChangeEventsForVNodes(currentFocusPath, newFocus))
        {
            needsRefresh = true;
        }

        return newFocus;
    }

    /// <summary>
    /// Follows Successor links until a node has none and returns that node; a node without a
    /// successor is returned as is.
    /// </summary>
    private static VNode? GetFinalSuccessor(VNode currentFocus)
    {
        while (currentFocus?.Successor != null)
        {
            currentFocus = currentFocus.Successor;
        }

        return currentFocus;
    }
}
