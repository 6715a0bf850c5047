/*
 * Members start at one, so the default value zero matches neither.
 */
namespace ScriptPlanning;

public enum ScriptingDirection
{
    DeployingToX = 1,

    DeployingToY = 2
}
