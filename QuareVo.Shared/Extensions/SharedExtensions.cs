/*
 * Registers what services resolve from the shared library; none of its classes is resolved yet.
 */
using Microsoft.Extensions.DependencyInjection;

namespace QuareVo.Shared.Extensions;

public static class SharedExtensions
{
    public static IServiceCollection AddSharedExtensions(this IServiceCollection services) => services;
}
