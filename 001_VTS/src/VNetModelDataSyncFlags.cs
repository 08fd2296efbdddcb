/// <summary>
/// Per-model flags marking which data syncs are still required, plus Last_DraggingPhysics.
/// </summary>
public class VNetModelDataSyncFlags
{
    public bool Required_NewJoinSync;
    public bool Required_ExpressionSync;
    public bool Required_DraggingPhysicsSync;
    public int Last_DraggingPhysics;
}
