/*
 * Compile outcome enums: the error source starts at None, and the status is numbered from 1, so a
 * default of 0 matches no member.
 */
namespace Welrodex.Client.Lib.Services.Flow;

public enum CompileErrorType
{
    None,
    Client,
    Service
}

public enum CompileStatus
{
    Success = 1,
    Failure = 2,
}
