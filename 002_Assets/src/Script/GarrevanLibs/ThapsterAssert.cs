/*
 * Calls to these methods are compiled only when the SANDBOX symbol is defined in the calling code.
 * Otherwise the call and the evaluation of its arguments are dropped.
 */
using UnityEngine;

public class ThapsterAssert
{
    [System.Diagnostics.Conditional("SANDBOX")]
    public static void True(bool shouldBeTrue)
    {
        if (!shouldBeTrue) {
        }
    }
    [System.Diagnostics.Conditional("SANDBOX")]
    public static void True(bool shouldBeTrue, string message)
    {
        if (!shouldBeTrue) {
        }
    }
}
