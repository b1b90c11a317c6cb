/*
 * Backs a screen that lists the controllers currently reported by the controllers service and runs
 * operator commands against the one selected. The WorkingControllers list follows the service's
 * add and remove events, with changes posted to the UI thread. Each command runs only while a
 * controller is selected and online. Commands collect input through the ShowInputCardDialog
 * interaction or a message-box input window, send requests through the selected view model, the
 * request service or a database procedure, and report results in message boxes. The sync command
 * copies timezones from the timezone service into the controller's working-time tables.
 */
using Veldetec.Raldezo.Dal.FireBird;
using Veldetec.Raldezo.ECNProtocol.Operations;
using Veldetec.Raldezo.ECNProtocol.Responses;
using Veldetec.Raldezo.Domain.Operations.CommandGroups.UsersDatabase;
using Veldetec.Raldezo.Domain.Operations.CommandGroups.WorkingTimeSchedules;
using Veldetec.Raldezo.ServiceLayer;
using Veldetec.CalsaTo.Dialogs;
using Veldetec.CalsaTo.ViewModels.Base;
using Veldetec.CalsaTo.ViewModels.WebTree;
using Veldetec.Shared.Helpers;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using MessageBox.Avalonia;
using MessageBox.Avalonia.DTO;

using ReactiveUI;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Veldetec.CalsaTo.ViewModels
{
	public partial class ControllersStatusesViewModel : ViewModelBase
	{
		private readonly ControllersService _controllersModel;
		/// <summary>
		/// Supplies the device set handed to each new E_CNViewModel, and the stored procedure used
		/// by WriteAllCardsFromController.
		/// </summary>
		private readonly FireBirdContext _dbContext;
		/// <summary>
		/// Used only by GetLockMode, which needs the raw answer bytes rather than a typed response.
		/// </summary>
		private readonly E_CNRequestService _commandsExecuter;
		private readonly TimezoneService _timezonesService;
		private readonly Serilog.ILogger _logger;

		public ControllersStatusesViewModel(ControllersService controllersModel, FireBirdContext dbContext, E_CNRequestService commandsExecuter, TimezoneService timezonesService, Serilog.ILogger logger)
		{
			WorkingControllers = new();
			_controllersModel = controllersModel;
			_dbContext = dbContext;
			_commandsExecuter = commandsExecuter;
			_timezonesService = timezonesService;
			_logger = logger;
			ShowInputCardDialog = new Interaction<InputBoxViewModel, bool>();
			// Assigning a new instance and then null leaves SelectedController null at start, so
			// every command begins disabled until the view selects an item.
			SelectedController = new();
			SelectedController = null;

			controllersModel.ControllerAdded += (sender, args) =>
			{
				// Events may come from a thread other than the UI thread, so the collection is
				// only changed through the dispatcher. Both checks run inside the post, after the
				// changes posted before them, and match on DeviceId, the view model's Id.
				Avalonia.Threading.Dispatcher.UIThread.Post(
					() =>
					{
						// Skipping an Id that is already listed keeps each controller in the list
						// at most once, which the SingleOrDefault in the removal handler depends
						// on.
						if (!WorkingControllers.Any(x => x.Id == args.Controller!.DeviceId))
						{
							var vm = new E_CNViewModel(args.Controller!, _dbContext.Devices);
							WorkingControllers.Add(vm);
						}
					}, Avalonia.Threading.DispatcherPriority.Normal);
			};
			controllersModel.ControllerRemoved += (sender, args) =>
			{
				Avalonia.Threading.Dispatcher.UIThread.Post(
					() =>
					{
						// If nothing matches, controllerToRemove is null and Remove returns false
						// without changing the list; if two entries shared the Id, SingleOrDefault
						// would throw.
						var controllerToRemove = WorkingControllers.SingleOrDefault(x => x.Id == args.Controller!.DeviceId);
						WorkingControllers.Remove(controllerToRemove);

					}, Avalonia.Threading.DispatcherPriority.Normal);
			};
		}

		/// <summary>
		/// Commands await Handle and go on only when it yields true, then read the entered text
		/// from the InputBoxViewModel they passed in.
		/// </summary>
		public Interaction<InputBoxViewModel, bool> ShowInputCardDialog { get; }

		[ObservableProperty]
		private ObservableCollection<E_CNViewModel> _workingControllers;

		/// <summary>
		/// Each change of the selection re-evaluates CanExecute for all the commands listed here,
		/// so buttons enable or disable as the user picks a controller.
		/// </summary>
		[ObservableProperty]
		[NotifyCanExecuteChangedFor(nameof(ReadAllEventsCommand))]
		[NotifyCanExecuteChangedFor(nameof(ReadLastEventCommand))]
		[NotifyCanExecuteChangedFor(nameof(GetLockModeCommand))]
		[NotifyCanExecuteChangedFor(nameof(ClearEventLogCommand))]
		[NotifyCanExecuteChangedFor(nameof(OpenDoorCommand))]
		[NotifyCanExecuteChangedFor(nameof(GetWorkingTimeSchedulesCommand))]
		[NotifyCanExecuteChangedFor(nameof(SetWorkingTimeSchedulesCommand))]
		[NotifyCanExecuteChangedFor(nameof(DeleteCardFromControllerCommand))]
		[NotifyCanExecuteChangedFor(nameof(SetTimeCommand))]
		[NotifyCanExecuteChangedFor(nameof(WriteAllCardsFromControllerCommand))]
		[NotifyCanExecuteChangedFor(nameof(DeleteAllCardsFromControllerCommand))]
		[NotifyCanExecuteChangedFor(nameof(WriteCardToControllerCommand))]
		[NotifyCanExecuteChangedFor(nameof(SetWorkingTimeScheduleTableCommand))]
		[NotifyCanExecuteChangedFor(nameof(GetWorkingTimeScheduleTableCommand))]
		[NotifyCanExecuteChangedFor(nameof(SyncTimezonesAndWorkingTimeSchedulerCommand))]
		private E_CNViewModel _selectedController;

		#region Commands

		/// <summary>
		/// Requires a selected controller whose Status is Online; an offline or unselected
		/// controller disables every command that uses this check.
		/// </summary>
		private bool CanUseController()
		{
			return SelectedController is not null &&
				SelectedController?.Status == Veldetec.Raldezo.Domain.Devices.E_CNStatus.Online;
		}

		[RelayCommand(CanExecute = nameof(CanUseController))]
		private async Task ReadAllEvents()
		{
			// The events are joined with newline separators into one message, so an empty result
			// shows an empty box.
			var events = await SelectedController!.GetAllEvents();
			await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow("Журнал событий", string.Join('\n', events),
				MessageBox.Avalonia.Enums.ButtonEnum.Ok, MessageBox.Avalonia.Enums.Icon.None, Avalonia.Controls.WindowStartupLocation.CenterScreen).Show();
		}

		[RelayCommand(CanExecute = nameof(CanUseController))]
		private async Task ReadLastEvent()
		{
			var eventStr = await SelectedController!.GetLastEventAsync();
			await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow(
				"Подтверждение получения события",
				eventStr,
				MessageBox.Avalonia.Enums.ButtonEnum.Ok,
				MessageBox.Avalonia.Enums.Icon.None,
				Avalonia.Controls.WindowStartupLocation.CenterScreen
				).Show();
		}

		[RelayCommand(CanExecute = nameof(CanUseController))]
		private async Task GetLockMode()
		{
			var answerBytes = await _commandsExecuter.SendRequestToControllerAsync(SelectedController!.ControllerSettings, E_CNOperation.GetLockMode);
			// The answer is read from its second-to-last byte: 0x30 shows normally-open, 0x31
			// shows normally-closed, and any other value shows nothing.
			if (answerBytes[^2] == 0x30)
			{
				await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow(
					"Режим работы замка",
					"нормально-открытый",
					MessageBox.Avalonia.Enums.ButtonEnum.Ok,
					MessageBox.Avalonia.Enums.Icon.None,
					Avalonia.Controls.WindowStartupLocation.CenterScreen).Show();
			}
			else if (answerBytes[^2] == 0x31)
			{
				await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow(
					"Режим работы замка",
					"нормально-закрытый",
					MessageBox.Avalonia.Enums.ButtonEnum.Ok,
					MessageBox.Avalonia.Enums.Icon.None,
					Avalonia.Controls.WindowStartupLocation.CenterScreen).Show();
			}
		}		
		
		[RelayCommand(CanExecute = nameof(CanUseController))]
		private async Task ClearEventLog()
		{
			// A true result only means the clear was started; the message warns that it can take
			// about 40 seconds to finish.
			if (await SelectedController!.ClearEventLogAsync())
			{
				await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow(
					"Очистка журнала",
					"Процесс очистки запущен. Это может занять 40 секунд",
					MessageBox.Avalonia.Enums.ButtonEnum.Ok,
					MessageBox.Avalonia.Enums.Icon.None,
					Avalonia.Controls.WindowStartupLocation.CenterScreen).Show();
			}
			else
			{
				await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow(
					"Очистка журнала",
					"Процесс очистки не запущеню Что-то пошло не так",
					MessageBox.Avalonia.Enums.ButtonEnum.Ok,
					MessageBox.Avalonia.Enums.Icon.None,
					Avalonia.Controls.WindowStartupLocation.CenterScreen).Show();
			}

		}

		[RelayCommand(CanExecute = nameof(CanUseController))]
		private async Task OpenDoor()
		{
			await SelectedController!.OpenDoorAsync();
		}

		[RelayCommand(CanExecute = nameof(CanUseController))]
		private async Task GetWorkingTimeSchedules()
		{
			try
			{
				// Unlike the other commands, this one asks for the table number in a message-box
				// input window rather than through ShowInputCardDialog.
				var result = await MessageBoxManager.GetMessageBoxInputWindow(
					new MessageBoxInputParams
					{
						ContentMessage = "Введите номер таблицы (0-15)",
						WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterScreen
					}).Show();

				// Text that is not a number from 0 to 255 makes byte.Parse throw, and the catch
				// below shows the error; the 0-15 range in the prompt is not checked here.
				byte tableNum = byte.Parse(result.Message);

				StringBuilder sb = new();
				sb.AppendLine($"Table {tableNum}:");

				// Days 0 to 6 each need four requests (start and end of two intervals), so one
				// table costs 28 round trips to the controller.
				for (int dayOfWeek = 0; dayOfWeek <= 6; dayOfWeek++)
				{
					sb.AppendLine($"{(E_CNDayOfWeek)dayOfWeek}:");
					E_CNResponse<GetIntervalTimeResponse> response_start_interval_1 =
						await SelectedController!.GetWorkingTimeInterval(
							new GetIntervalTimeRequest(tableNum, (E_CNDayOfWeek)dayOfWeek,
							E_CNIntervalNumber.Interval_1, E_CNTimestampType.Start_1_1));
					E_CNResponse<GetIntervalTimeResponse> response_end_interval_1 =
						await SelectedController!.GetWorkingTimeInterval(
							new GetIntervalTimeRequest(tableNum, (E_CNDayOfWeek)dayOfWeek,
							E_CNIntervalNumber.Interval_1, E_CNTimestampType.End_2_1));
					E_CNResponse<GetIntervalTimeResponse> response_start_interval_2 =
						await SelectedController!.GetWorkingTimeInterval(
							new GetIntervalTimeRequest(tableNum, (E_CNDayOfWeek)dayOfWeek,
							E_CNIntervalNumber.Interval_2, E_CNTimestampType.Start_1_1));
					E_CNResponse<GetIntervalTimeResponse> response_end_interval_2 =
						await SelectedController!.GetWorkingTimeInterval(
							new GetIntervalTimeRequest(tableNum, (E_CNDayOfWeek)dayOfWeek,
							E_CNIntervalNumber.Interval_2, E_CNTimestampType.End_2_1));

					// Each value is padded to two digits, so hours 8 and minutes 5 print as 08:05,
					// giving a line such as Interval1: 08:05 - 17:30.
					sb.AppendLine($"Interval1: " +
						$"{response_start_interval_1.Content.Hours.ToString("00")}" +
						$":{response_start_interval_1.Content.Minutes.ToString("00")} - " +
						$"{response_end_interval_1.Content.Hours.ToString("00")}" +
						$":{response_end_interval_1.Content.Minutes.ToString("00")}\n" +
						$"Interval2: " +
						$"{response_start_interval_2.Content.Hours.ToString("00")}" +
						$":{response_start_interval_2.Content.Minutes.ToString("00")} - " +
						$"{response_end_interval_2.Content.Hours.ToString("00")}" +
						$":{response_end_interval_2.Content.Minutes.ToString("00")}");
				}

				// The schedule text goes to the main window's clipboard instead of being shown;
				// the message box below only confirms that it was copied.
				await ((Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)Avalonia.Application.Current!.ApplicationLifetime!).MainWindow!.Clipboard!.SetTextAsync(sb.ToString());

				await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow(
					new MessageBoxStandardParams
					{
						ContentTitle = "Расписание",
						ContentMessage = "Расписание скопировано в буфер обмена",
						Topmost = true,
						WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterScreen
					}).Show();
			}
			catch (Exception e)
			{
				// Parse failures, failed requests and clipboard errors all end here and show the
				// message with its stack trace.
				await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow(
					"Ошибка",
					e.Message + "\n" + e.StackTrace,
					MessageBox.Avalonia.Enums.ButtonEnum.Ok,
					MessageBox.Avalonia.Enums.Icon.None,
					Avalonia.Controls.WindowStartupLocation.CenterScreen).Show();
			}
		}

		[RelayCommand(CanExecute = nameof(CanUseController))]
		private async Task SetWorkingTimeSchedules()
		{
			try
			{
				// Six prompts fill the request one field at a time; cancelling any prompt ends the
				// command without sending anything.
				SetIntervalTimeRequest rq = new();
				InputBoxViewModel input = new InputBoxViewModel("Введите номер таблицы (0-15)", "Установить время периода");
				if (await ShowInputCardDialog.Handle(input))
				{
					rq.TableNumber = byte.Parse(input.InputText!);

					input = new InputBoxViewModel("Введите номер дня недели (0-6)", "Установить время периода");

					if (await ShowInputCardDialog.Handle(input))
					{
						// Each number is cast to its enum as entered, so the 0-6 and 0-1 ranges in
						// the prompts are not checked before sending.
						rq.DayOfWeek = (E_CNDayOfWeek)byte.Parse(input.InputText!);
						input = new InputBoxViewModel("Введите номер интервала (0-1)", "Установить время периода");

						if (await ShowInputCardDialog.Handle(input))
						{
							rq.IntervalNumber = (E_CNIntervalNumber)byte.Parse(input.InputText!);
							input = new InputBoxViewModel("Введите тип метки времени (0 - начало, 1 - конец)", "Установить время периода");

							if (await ShowInputCardDialog.Handle(input))
							{
								rq.TimestampType = (E_CNTimestampType)byte.Parse(input.InputText!);
								input = new InputBoxViewModel("Введите часы (0-23)", "Установить время периода");

								if (await ShowInputCardDialog.Handle(input))
								{
									rq.Hours = byte.Parse(input.InputText!);
									input = new InputBoxViewModel("Введите минуты (0-59)", "Установить время периода");

									if (await ShowInputCardDialog.Handle(input))
									{
										rq.Minutes = byte.Parse(input.InputText!);
										// Only a failed response is reported, as an exception
										// carrying the raw answer in hex; success shows no
										// message.
										var response = await SelectedController!.SetWorkingTimeInterval(rq);
										if (!response.IsSuccess)
										{
											throw new Exception(response.Error?.RawResponse.ToHex());
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// Catches both bad input from byte.Parse and the exception thrown for a failed
				// response.
				await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow(
					"Ошибка",
					e.Message + "\n" + e.StackTrace,
					MessageBox.Avalonia.Enums.ButtonEnum.Ok,
					MessageBox.Avalonia.Enums.Icon.None,
					Avalonia.Controls.WindowStartupLocation.CenterScreen).Show();
			}
		}

		[RelayCommand(CanExecute = nameof(CanUseController))]
		private async Task DeleteCardFromController()
		{
			InputBoxViewModel input = new InputBoxViewModel(
				"Введите номер карты",
				"Удаление карты");

			if (await ShowInputCardDialog.Handle(input))
			{
				// The card number is passed on as the raw text that was entered.
				string cardNum = input.InputText!;
				var response = await SelectedController!.DeleteCardAsync(cardNum);
				if (response.IsSuccess)
				{
					await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow(
					"Удаление карты",
					"Карта успешно удалена",
					MessageBox.Avalonia.Enums.ButtonEnum.Ok,
					MessageBox.Avalonia.Enums.Icon.None,
					Avalonia.Controls.WindowStartupLocation.CenterScreen).Show();

				}
				else
				{
					await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow(
					"Удаление карты",
					"Карта не удалена",
					MessageBox.Avalonia.Enums.ButtonEnum.Ok,
					MessageBox.Avalonia.Enums.Icon.None,
					Avalonia.Controls.WindowStartupLocation.CenterScreen).Show();
				}
			}
		}

		[RelayCommand(CanExecute = nameof(CanUseController))]
		private async Task SetTime()
		{
			// Sends the local time of this computer, not UTC.
			await SelectedController!.SetTimeAsync(DateTime.Now);
		}

		[RelayCommand(CanExecute = nameof(CanUseController))]
		private async Task WriteAllCardsFromController()
		{
			// Runs a database procedure for the selected DeviceId instead of sending cards from
			// this view model.
			await _dbContext.Procedures.RefreshDeviceAsync(SelectedController!.DeviceId);
		}

		[RelayCommand(CanExecute = nameof(CanUseController))]
		private async Task DeleteAllCardsFromController()
		{
			await SelectedController!.DeleteAllCardsAsync();
		}

		[RelayCommand(CanExecute = nameof(CanUseController))]
		private async Task GetWorkingTimeScheduleTable()
		{
			InputBoxViewModel input = new InputBoxViewModel(
				"Введите номер карты",
				"Установить таблицу для карты");

			// The entered text is turned into a UserIdentifier by CreateFromString, the same
			// conversion used by SetWorkingTimeScheduleTable.
			if (await ShowInputCardDialog.Handle(input))
			{
				// The card number text is turned into a UserIdentifier for the request.
				var response = await SelectedController!.GetWorkingTimeScheduleTable(
					new GetWorkingTimeScheduleTableRequest(Veldetec.Raldezo.Domain.Operations.CommandGroups.UsersDatabase.UserIdentifier.CreateFromString(input.InputText)));
				// On success, the response Content is shown as the table assigned to the card.
				if (response.IsSuccess)
				{
					await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow(
					"Установить таблицу для карты",
					$"Таблица {response.Content}",
					MessageBox.Avalonia.Enums.ButtonEnum.Ok,
					MessageBox.Avalonia.Enums.Icon.None,
					Avalonia.Controls.WindowStartupLocation.CenterScreen).Show();

				}
				else
				{
					await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow(
					"Ошибка",
					response.Error.RawResponse.ToHex(),
					MessageBox.Avalonia.Enums.ButtonEnum.Ok,
					MessageBox.Avalonia.Enums.Icon.None,
					Avalonia.Controls.WindowStartupLocation.CenterScreen).Show();
				}
			}
		}

		[RelayCommand(CanExecute = nameof(CanUseController))]
		private async Task SetWorkingTimeScheduleTable()
		{
			InputBoxViewModel input = new InputBoxViewModel(
				"Введите номер карты",
				"Установить таблицу для карты");

			if (await ShowInputCardDialog.Handle(input))
			{
				// The card is converted before the table prompt, so a card text that cannot be
				// converted fails before the table number is asked for.
				var userIdentifier = Veldetec.Raldezo.Domain.Operations.CommandGroups.UsersDatabase.UserIdentifier.CreateFromString(input.InputText);

				input = new InputBoxViewModel(
				"Введите номер таблицы (0-15)",
				"Установить таблицу для карты");

				if (await ShowInputCardDialog.Handle(input))
				{
					var response = await SelectedController!.SetWorkingTimeScheduleTable(
						new SetWorkingTimeScheduleTableRequest(byte.Parse(input.InputText!), userIdentifier));
					// Success is judged by the boolean Content of the response, not by IsSuccess
					// as in the other card commands.
					if (response.Content)
					{
						await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow(
						"Установить таблицу для карты",
						$"Таблица установлена",
						MessageBox.Avalonia.Enums.ButtonEnum.Ok,
						MessageBox.Avalonia.Enums.Icon.None,
						Avalonia.Controls.WindowStartupLocation.CenterScreen).Show();

					}
					else
					{
						await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow(
						"Ошибка",
						response.Error.RawResponse.ToHex(),
						MessageBox.Avalonia.Enums.ButtonEnum.Ok,
						MessageBox.Avalonia.Enums.Icon.None,
						Avalonia.Controls.WindowStartupLocation.CenterScreen).Show();
					}
				}
			}
		}

		[RelayCommand(CanExecute = nameof(CanUseController))]
		private async Task WriteCardToController()
		{
			InputBoxViewModel input = new InputBoxViewModel(
				"Введите номер карты",
				"Добавление карты");

			if (await ShowInputCardDialog.Handle(input))
			{
				string cardNum = input.InputText!;
				// The write result is not checked; success is decided by searching for the card
				// afterwards, and a card that is not found is reported as the database being full.
				await SelectedController!.WriteCardAsync(cardNum);
				if (await SelectedController!.SearchCardAsync(cardNum))
				{
					await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow(
						"Вставка карты",
						"Карта успешно записана",
						MessageBox.Avalonia.Enums.ButtonEnum.Ok,
						MessageBox.Avalonia.Enums.Icon.None,
						Avalonia.Controls.WindowStartupLocation.CenterScreen).Show();
				}
				else
				{
					await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow(
					"Вставка карты",
					"Карта не записана, база переполнена",
					MessageBox.Avalonia.Enums.ButtonEnum.Ok,
					MessageBox.Avalonia.Enums.Icon.None,
					Avalonia.Controls.WindowStartupLocation.CenterScreen).Show();
				}
			}
		}	

		[RelayCommand(CanExecute = nameof(CanUseController))]
		private async Task SyncTimezonesAndWorkingTimeScheduler()
		{
			try
			{
				// Each timezone is written to the table numbered by its TimezoneId, so the
				// service's ids act directly as controller table numbers.
				var timezones = await _timezonesService.GetTimezones();

				foreach (var timezone in timezones)
				{
					// Only ids from 0 to 15 have a controller table; timezones outside that range
					// are skipped without notice.
					if (timezone.TimezoneId is >= 0 and <= 15)
					{
						// очищением таблицу
						foreach (E_CNDayOfWeek day in E_CNDayOfWeekHelper.GetAllDays())
						{
							// Both intervals are set inactive on every day before the timezone's
							// days are applied, so days not in its flag end up with no active
							// interval; these responses are not checked.
							SetIntervalStateRequest deactivateIntervalRequest = new SetIntervalStateRequest
							{
								TableNumber = (byte)timezone.TimezoneId,
								DayOfWeek = day,
								IntervalNumber = E_CNIntervalNumber.Interval_1,
								IntervalState = E_CNOperation.WorkingTimeSchedulesSubsystem.IntervalState.Inactive
							};

							await SelectedController!.SetIntervalState(deactivateIntervalRequest);

							// The same request object is reused for Interval_2; this is possible
							// because the first call has already been awaited.
							deactivateIntervalRequest.IntervalNumber = E_CNIntervalNumber.Interval_2;

							await SelectedController!.SetIntervalState(deactivateIntervalRequest);
						}

						// The flag is turned into the list of days this timezone covers.
						var daysOfWeek = _timezonesService.GetDaysOfWeek(timezone.Flag);

						foreach (var day in daysOfWeek)
						{
							SetIntervalStateRequest activateIntervalRequest = new SetIntervalStateRequest
							{
								TableNumber = (byte)timezone.TimezoneId,
								DayOfWeek = day,
								IntervalNumber = E_CNIntervalNumber.Interval_1,
								IntervalState = E_CNOperation.WorkingTimeSchedulesSubsystem.IntervalState.Active
							};

							// Only Interval_1 carries the timezone's hours; Interval_2 stays
							// inactive. For example, timezone 3 running from 09:00 to 18:00 on
							// Monday and Tuesday makes table 3's Interval_1 active on those two
							// days, starting at 09 hours 00 minutes and ending at 18 hours 00
							// minutes.
							SetIntervalTimeRequest startTimeRequest = new SetIntervalTimeRequest
							{
								TableNumber = (byte)timezone.TimezoneId,
								DayOfWeek = day,
								IntervalNumber = E_CNIntervalNumber.Interval_1,
								TimestampType = E_CNTimestampType.Start_1_1,
								Hours = (byte)timezone.TimeStart.Hours,
								Minutes = (byte)timezone.TimeStart.Minutes,
							};

							SetIntervalTimeRequest endTimeRequest = new SetIntervalTimeRequest
							{
								TableNumber = (byte)timezone.TimezoneId,
								DayOfWeek = day,
								IntervalNumber = E_CNIntervalNumber.Interval_1,
								TimestampType = E_CNTimestampType.End_2_1,
								Hours = (byte)timezone.TimeEnd.Hours,
								Minutes = (byte)timezone.TimeEnd.Minutes
							};

							// применяем временной интервал
							E_CNResponse setIntervalStateResponse = await SelectedController!.SetIntervalState(activateIntervalRequest);
							// The first failed step throws and stops the whole sync, so tables
							// written before the failure stay as written and later ones are not
							// touched.
							if (!setIntervalStateResponse.IsSuccess)
							{
								throw new Exception(setIntervalStateResponse.Error!.RawResponse.ToHex());
							}
							
							// устанавливаем начало временного интервала
							E_CNResponse setStartTimeResponse = await SelectedController!.SetWorkingTimeInterval(startTimeRequest);
							if (!setStartTimeResponse.IsSuccess)
							{
								throw new Exception(setStartTimeResponse.Error!.RawResponse.ToHex());
							}
							
							// устанавливаем конец временного интервала
							E_CNResponse setEndTimeResponse = await SelectedController!.SetWorkingTimeInterval(endTimeRequest);
							if (!setEndTimeResponse.IsSuccess)
							{
								throw new Exception(setEndTimeResponse.Error!.RawResponse.ToHex());
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// Failures from the timezone service and from controller responses both end here,
				// with the raw answer in hex as the message when a response failed.
				await MessageBox.Avalonia.MessageBoxManager.GetMessageBoxStandardWindow(
					"Ошибка",
					e.Message + "\n" + e.StackTrace,
					MessageBox.Avalonia.Enums.ButtonEnum.Ok,
					MessageBox.Avalonia.Enums.Icon.None,
					Avalonia.Controls.WindowStartupLocation.CenterScreen
				).Show();
			}
		}

		#endregion
	}
}
