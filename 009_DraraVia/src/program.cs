using WebApplication1.Http;
using WebApplication1.Stdio;

/// <summary>
/// MCP PostgreSQL 比较服务 - 入口
/// </summary>
/// <summary>
/// 程序主类，用于启动 MCP 服务
/// </summary>
class Program
{
    /// <summary>
    /// MCP 服务入口点
    /// 支持两种传输方式：
    /// 1. stdio：标准输入输出（默认，用于 VS Code MCP）
    /// 2. HTTP：Streamable HTTP（用于远程/集成场景）
    /// </summary>
    /// <param name="args">命令行参数：
    /// - 无参数：使用 stdio 传输（默认）
    /// - --http [端口/地址]：使用 Streamable HTTP 传输，如：--http 8080、--http :8080、--http 127.0.0.1:8080
    /// </param>
    static async Task Main(string[] args)
    {
        // 设置 TLS 协议，确保与各种 HTTPS 服务器的兼容性
        // 额外启用 TLS 1.1 和 TLS 1.2
        System.Net.ServicePointManager.SecurityProtocol |= 
            System.Net.SecurityProtocolType.Tls11 | 
            System.Net.SecurityProtocolType.Tls12;

        var cliArgs = System.Environment.GetCommandLineArgs();
        // Only the first exact, case-sensitive "--http" counts; the value after it is passed to
        // the HTTP host as given.
        var httpIndex = System.Array.IndexOf(cliArgs, "--http");
        // A trailing "--http" with no value falls through to stdio mode.
        if (httpIndex >= 0 && httpIndex + 1 < cliArgs.Length)
        {
            var listen = cliArgs[httpIndex + 1];
            await HttpHost.RunAsync(listen);
            // Return so stdio mode never starts after the HTTP host ends.
            return;
        }

        // 默认使用 stdio 模式
        await StdioHost.RunAsync();
    }
}
