/// <summary>
/// Declares four updater branches: alpha, beta, cutting edge and stable.
/// </summary>
internal enum EUpdaterBranch
{
    ALPHA,
    BETA,
    CUTTING_EDGE,
    STABLE
}
