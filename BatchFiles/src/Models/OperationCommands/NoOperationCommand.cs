/*
 * Overrides only Name; every other member comes from OperationCommand.
 */
using BatchFiles.OperationCommands;

namespace BatchFiles.Models.OperationCommands;

public class NoOperationCommand : OperationCommand
{
    public override string Name => "何もしない";
}
