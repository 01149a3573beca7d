using System;
using System.Collections.Generic;
using System.Linq;
using NortaTro.Config;
using NortaTro.Data;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Models.Parameters;
using NortaTro.Services.URLService;
using NortaTro.Views;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Task = System.Threading.Tasks.Task;

namespace NortaTro
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            MainPage = new MainPage();
        }

        async protected override void OnStart()
        {
            //OnStart() phương thức chạy tại thời điểm ứng dụng khởi chạy
            AppCenter.Start("android={ANDROID_APP_SECRET};ios={IOS_APP_SECRET}",
                              typeof(Analytics), typeof(Crashes));

            //end

#if DEBUG
            //Url API Dev
            MainHost.MainHostUrl =  "http://dev-api.example/";
            MainHost.InformationUrl = "http://dev-timekeeping.example/";
            //end
#else
            //Url API Production
            MainHost.MainHostUrl =  "https://api.example/";
            MainHost.InformationUrl = "https://info.example/";
            //end
#endif

            #region Sync Organization

            await Task.Factory.StartNew(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(5));
                var individualWageSummaryService = new IndividualWageSummaryService(); ;
                var allIndividualWageSummaryList = await individualWageSummaryService.List();
                foreach (var organizationId in allIndividualWageSummaryList.Organizations)
                    await Organization.FullSync(organizationId);
            });

            #endregion

            #region SyncDataLogg

            await Task.Factory.StartNew(async () =>
            {
                await SyncDataLog();
            });

            #endregion

            #region Kiểm tra Internet

            var current = Connectivity.NetworkAccess;
            Settings.CheckNetWork = current == NetworkAccess.Internet;
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            #endregion
        }

        private static void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
             Settings.CheckNetWork = e.NetworkAccess == NetworkAccess.Internet;
        }

        /// <summary>
        /// Đồng bộ Datalogg
        /// </summary>
        private async Task SyncDataLog()
        {
            await Task.Delay(TimeSpan.FromSeconds(15));
            var empno = Settings.UserName;
            var dataDataLog = Product_ProductLine_And_DateLogg.GetDataLog().ToList();
            var listId = new List<int>();

            if (empno == null) return;

            foreach (var Data in dataDataLog)
            {
                if (!Settings.CheckNetWork)
                {
                    LoadingHelper.DismissLoading();
                    break;
                }
                var response = await SendDatatoHistogramServices.SendDataLogg(empno, Data);

                if (response != null)
                {
                    listId.Add(Data.Id.GetValueOrDefault());
                }
            }
			
            #region Cập nhật lại trạng thái Datalog đồng bộ thành công

            Product_ProductLine_And_DateLogg.ChangeStatusSend(listId);

            #endregion
        }
    }
}
