using System;
using System.Windows;
using System.Windows.Shell;

using SharedSources;

namespace EvreRix.Models.TaskBar
{
    /// <summary>
    /// Класс для показа процесса установки programms panel
    /// </summary>
    public class TaskBarInfo
    {
        /// <summary>
        /// Значение прогресса загрузки пакетов
        /// </summary>
        private double downloadProgress;

        /// <summary>
        /// Значение прогресса установки
        /// </summary>
        private double installProgress;

        /// <summary>
        /// Ссылка на объект для отображения процесса установки 
        /// </summary>
        private readonly TaskbarItemInfo TaskbarItemInfo;

        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="taskbarItemInfo"></param>
        public TaskBarInfo(TaskbarItemInfo taskbarItemInfo)
        {
            TaskbarItemInfo = taskbarItemInfo;
        }

        /// <summary>
        /// Меняем состояние на паузу
        /// </summary>
        public void ShowPauseInstall()
        {
            // Every state change also sets the value to 1, so the bar shows full until the next
            // progress update.
            ChangeState(TaskbarItemProgressState.Paused);
        }

        /// <summary>
        /// Меняем состояние на ожидание
        /// </summary>
        public void ShowStartInstall()
        {
            ChangeState(TaskbarItemProgressState.Indeterminate);
        }

        /// <summary>
        /// Меняем состояние на завершено
        /// </summary>
        public void ShowCompletedInstall()
        {
            // None hides the taskbar progress indicator.
            ChangeState(TaskbarItemProgressState.None);
        }

        /// <summary>
        /// Изменяем значения прогресса установки
        /// Общий прогресс расчитывается как сумма прогресса загрузки и прогресса установки
        /// </summary>
        /// <param name="value"></param>
        public void ChangeInstallProgress(double value)
        {
            // Values are capped at 100 but not floored, so a negative value lowers the total.
            installProgress = value > 100 ? 100 : value ;
            // The total is the two halves averaged: download 100 and install 50 give 150 / 200 =
            // 0.75.
            ChangeTotalProgress((downloadProgress + installProgress) / 200);
        }

        /// <summary>
        /// Изменяем значения прогресса загрузки
        /// Общий прогресс расчитывается как сумма прогресса загрузки и прогресса установки
        /// </summary>
        /// <param name="value"></param>
        public void ChangeDownloadProgress(double value)
        {
            downloadProgress = value > 100 ? 100 : value;
            // In creation mode only one package is downloaded, so the download alone fills the
            // bar: 60 gives 60 / 100 = 0.6.
            ChangeTotalProgress((downloadProgress + installProgress) / /*установочный пакет*/(App.CreationModeEnabled ? 100 : 200 /* т.к. качается 2 пакета - установки и программы*/ ));
        }

        /// <summary>
        /// Запись информации о текущем прогрессе в progress bar
        /// </summary>
        private void ChangeTotalProgress(double value)
        {
            try
            {
                // Both updates go through the dispatcher, so this can be called from worker
                // threads.
                App.MainAppWindow.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Caps at 1 for the creation-mode case, where download plus install can go
                    // past 100.
                    if (value > 1)
                        value = 1;
                    
                    //установка обычного состояния в случае события изменения прогресса
                    if (TaskbarItemInfo.ProgressState != TaskbarItemProgressState.Normal)
                        TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;

                    TaskbarItemInfo.ProgressValue = value;
                }));

            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Изменение состояния программы в программной панели задач
        /// </summary>
        /// <param name="state"></param>
        private void ChangeState(TaskbarItemProgressState state)
        {
            // The try only covers queueing the call; errors inside the queued action are not
            // caught here.
            try
            {
                App.MainAppWindow.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (TaskbarItemInfo != null)
                    {
                        TaskbarItemInfo.ProgressState = state;
                        TaskbarItemInfo.ProgressValue = 1;
                    }
                }));
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }

        }
    }
}
