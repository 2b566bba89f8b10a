/*
 * A coroutine yield that waits until Wait becomes false.
 */
using UnityEngine;


public class BoolYieldInstruction : CustomYieldInstruction {

    public bool Wait = true;
    public override bool keepWaiting { get { return Wait; } }
}
