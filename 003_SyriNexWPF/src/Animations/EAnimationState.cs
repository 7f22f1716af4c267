/*
 * Lists the lifecycle states an Animation reports; the synchronizer drops Finished ones.
 */
namespace SyriNex.WPF.Animations {
    public enum EAnimationState {
        WaitForStart,
        Paused,
        Started,
        Stopped,
        Finished
    }
}
