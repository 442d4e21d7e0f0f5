using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using elraLor.Services;

namespace elraLor;

public static class MauiProgram
{
	/// <summary>
	/// Builds the MAUI application. It sets App as the root, registers two OpenSans font files
	/// under short aliases and adds the service interfaces from elraLor.Services. It also adds the
	/// platform connectivity object, then returns the built app.
	/// </summary>
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
			.ConfigureFonts(fonts =>
			{
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");

			});

        // A transient registration makes the container create a new instance each time the service
        // is resolved, so no instance is shared between consumers.
        builder.Services.AddTransient<IToken, Token>();
        builder.Services.AddTransient<ISSOService, SSOService>();
        builder.Services.AddTransient<IPreferencesService, PreferencesService>();
        builder.Services.AddTransient<IGetDeviceInfo, GetDeviceInfo>();      
        builder.Services.AddTransient<IUserService, UserService>();
        builder.Services.AddTransient<IGenericService, GenericService>();
        builder.Services.AddTransient<IFetchDataFromMobile, FetchDataFromMobile>();
        builder.Services.AddTransient<IAutoLoginService, AutoLoginService>();
        builder.Services.AddTransient<IPrivacyPolicyService, PrivacyPolicyService>();
        builder.Services.AddTransient<ICustomerService, CustomerService>();
        builder.Services.AddTransient<IGetDeviceInfo, GetDeviceInfo>();
		// Connectivity.Current is registered as one shared instance for every consumer.
		builder.Services.AddSingleton<Microsoft.Maui.Networking.IConnectivity>(Microsoft.Maui.Networking.Connectivity.Current);
		return builder.Build();
	}
}
