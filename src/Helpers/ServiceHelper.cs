/*
 * Resolves services from the running MAUI application's dependency-injection container, which is
 * read from MauiApplication.Current on each call.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;

namespace elraLor.Helpers
{
    public static class ServiceHelper
    {
        public static TService GetService<TService>() => Current.GetService<TService>();
        public static IServiceProvider Current => MauiApplication.Current.Services;
    }
}
