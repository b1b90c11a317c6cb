/*
 * Exposes E_CN reader commands as async methods. These cover the version ping, door opening,
 * reading, confirming and clearing events, writing, searching and deleting cards, the serial
 * number, setting the time, clearing users, and the working-time schedule tables and intervals.
 * Each method takes a fresh id from a shared counter, builds an E_CNOperation and sometimes fills
 * its Data bytes, and awaits the QueriesScheduler. It then branches three ways on the result:
 * IsSuccess, an answer that is not a success, or no answer at all. GetAllEvents is built from
 * GetLastEvent and ConfirmLastEvent and repeats that read-confirm pair until no event comes back.
 * Failure is returned in several shapes: false, null, an empty string, the raw result, or a
 * wrapper whose Content is left at its default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Veldetec.Raldezo.Domain.Operations.CommandGroups.Common;
using Veldetec.Raldezo.Domain.Operations.CommandGroups.UsersDatabase;
using Veldetec.Raldezo.Domain.Operations.CommandGroups.WorkingTimeSchedules;
using Veldetec.Raldezo.ECNProtocol;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.Raldezo.ECNProtocol.Messages;
using Veldetec.Raldezo.ECNProtocol.Messages.Enums;
using Veldetec.Raldezo.ECNProtocol.Operations;
using Veldetec.Raldezo.ECNProtocol.Parsers;
using Veldetec.Raldezo.ECNProtocol.Responses;
using Veldetec.Shared.Helpers;
using Serilog;

namespace Veldetec.Raldezo.Domain.Operations
{
    /// <summary>
    /// Реализация команд для работы со считывателями E_CN
    /// Является исполнителем операций E_CN, передвая сформированные операции на выполнение в планировщик запросов
    /// </summary>
    public class E_CNOperationsExecuter : IE_CNOperations, IWorkingTimeSchedulesCommands, IUsersDatabaseCommands, ICommonCommands
    {
        /// <summary>
        /// Running command counter shared by every method. It is only changed through Interlocked
        /// in NextCommandId, so concurrent calls get distinct ids. Each id tags that command's log
        /// lines and is passed to the scheduler with the operation.
        /// </summary>
        ulong _commandId;

        /// <summary>
        /// All device traffic goes through this scheduler; the executer itself never touches the
        /// connection and only builds operations and reads results.
        /// </summary>
        private readonly QueriesScheduler _queriesScheduler;
        /// <summary>
        /// Serilog logger; the {Method}-{Id} template properties let every log line of one command
        /// be matched by its id.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Both dependencies are stored exactly as given, with no null checks, and are used by
        /// every command method.
        /// </summary>
        public E_CNOperationsExecuter(QueriesScheduler queriesScheduler, ILogger logger)
        {
            _queriesScheduler = queriesScheduler;
            _logger = logger;
        }

        /// <summary>
        /// Срезает суффикс Async для полного имени метода
        /// </summary>
        private string GetCurrentMethod([CallerMemberName] string callerName = "") => callerName.Replace("Async", "");

        /// <summary>
        /// Генерирует идентификатор команды
        /// </summary>
        private ulong NextCommandId
        {
            // The first call returns 1, because the counter starts at 0 and is incremented before
            // it is returned.
            get
            {
                // When the counter has reached ulong.MaxValue it is put back to 0, so the
                // following increment yields 1 instead of wrapping to 0. For example, a counter at
                // MaxValue becomes 0, and then this call returns 1.
                Interlocked.CompareExchange(ref _commandId, 0, ulong.MaxValue);
                // Interlocked.Increment returns the new value, and that value becomes the id of
                // the calling command.
                return Interlocked.Increment(ref _commandId);
            }
        }

        /// <inheritdoc />
        public async Task<E_CNResponse<string>> Ping(E_CNConnectionsSettings connectionsSettings)
        {
            var commandId = NextCommandId;
            _logger.Debug("Отправка команды {Method}-{Id}", GetCurrentMethod(), commandId);
            // Ping carries no Data; the version is taken from the reply payload.
            var result = await _queriesScheduler.EnqueueOperationAsync(connectionsSettings, E_CNOperation.Common.Ping, commandId);
            _logger.Debug("Получен результат команды {Method}-{Id}: {RawDataHex}", GetCurrentMethod(), commandId, result.RawDataHex);
            if (result.IsSuccess)
            {
                // The payload is read as a hex string and used digit by digit below.
                var versionPayload = result.ResponseMessage.PayloadHex;
                _logger.Debug("Команда {Method}-{Id}: Получена версия {payload}", GetCurrentMethod(), commandId, versionPayload);


                var master = versionPayload[0] == '0' ? $"{versionPayload[1]}" : $"{versionPayload[0]}{versionPayload[1]}";
                var minor = versionPayload[2] == '0' ? $"{versionPayload[3]}" : $"{versionPayload[2]}{versionPayload[3]}";
                var major1 = versionPayload[4] == '0' ? $"{versionPayload[5]}" : $"{versionPayload[4]}{versionPayload[5]}";
                var major0 = versionPayload[6] == '0' ? $"{versionPayload[7]}" : $"{versionPayload[6]}{versionPayload[7]}";

                // Content is set only here; both failure paths return a wrapper whose Content
                // stays null.
                return new E_CNResponse<string>(result)
                {
                    Content = $"{master}.{minor}.{major1}.{major0}",
                };
            }

            // IsAnswerReceived without IsSuccess means the reader replied but the reply was not a
            // success; the next branch covers no reply at all.
            if (result.IsAnswerReceived)
            {
                _logger.Debug("Команда {Method}-{Id}: Не удалось получить версию", GetCurrentMethod(), commandId);
                return new E_CNResponse<string>(result);
            }

            _logger.Debug("Команда {Method}-{Id}: Нет ответа", GetCurrentMethod(), commandId);
            return new E_CNResponse<string>(result);
        }

        /// <inheritdoc />
        public async Task<bool> OpenDoor(E_CNConnectionsSettings connectionsSettings)
        {
            var commandId = NextCommandId;
            _logger.Debug("Отправка команды {Method}-{Id}", GetCurrentMethod(), commandId);
            // OpenDoor sends no Data. True comes only from a successful reply, so a refusal and a
            // missing answer both reach the caller as false.
            var result = await _queriesScheduler.EnqueueOperationAsync(connectionsSettings, E_CNOperation.OpenDoor, commandId);
            _logger.Debug("Получен результат команды {Method}-{Id}: {RawDataHex}", GetCurrentMethod(), commandId, result.RawDataHex);
            if (result.IsSuccess)
            {
                _logger.Debug("Команда {Method}-{Id}: Дверь открыта", GetCurrentMethod(), commandId);
                return true;
            }

            if (result.IsAnswerReceived)
            {
                _logger.Debug("Команда {Method}-{Id}: Не удалось открыть дверь", GetCurrentMethod(), commandId);
                return false;
            }

            _logger.Debug("Команда {Method}-{Id}: Нет ответа", GetCurrentMethod(), commandId);
            return false;
        }


        /// <inheritdoc />
        public async Task<List<E_CNEventMessage>> GetAllEvents(E_CNConnectionsSettings connectionsSettings)
        {
            // This id appears only in the log line below and in the failure message; every
            // GetLastEvent and ConfirmLastEvent call draws its own id.
            var commandId = NextCommandId;
            _logger.Debug("Отправка команды {Method}-{Id}", GetCurrentMethod(), commandId);
            var events = new List<E_CNEventMessage>();
            // The loop stops when GetLastEvent returns null. That happens when no events are left,
            // on an error reply, and when the reader does not answer.
            var @event = await GetLastEvent(connectionsSettings);
            while (@event is not null)
            {
                events.Add(@event);
                // Each event is confirmed before the next read, so the controller hands on the next
                // one. If a confirmation fails, the events gathered so far are returned.
                var confirmationResult = await ConfirmLastEvent(connectionsSettings);
                if (!confirmationResult)
                {
                    _logger.Debug("Не удалось подтвердить получение события {Method}-{Id}", GetCurrentMethod(), commandId);
                    return events;
                }

                // The next read comes only after the confirmation succeeds; a failed confirmation
                // has already returned the events gathered so far.
                @event = await GetLastEvent(connectionsSettings);
            }

            // The list may be empty when the very first read returns null; the method never
            // returns null.
            return events;
        }

        /// <inheritdoc />
        public async Task<E_CNEventMessage> GetLastEvent(E_CNConnectionsSettings connectionsSettings)
        {
            var commandId = NextCommandId;
            _logger.Debug("Отправка команды {Method}-{Id}", GetCurrentMethod(), commandId);
            // GetLastEvent sends no Data; the event is decoded from the reply message.
            var result = await _queriesScheduler.EnqueueOperationAsync(connectionsSettings, E_CNOperation.GetLastEvent, commandId);
            _logger.Debug("Получен результат команды {Method}-{Id}: {RawDataHex}", GetCurrentMethod(), commandId, result.RawDataHex);
            if (result.IsSuccess)
            {
                // The event object is built from ResponseMessage, not from the raw bytes.
                var eventMessage = new E_CNEventMessage(result.ResponseMessage);
                _logger.Information("Команда {Method}-{Id}: Получено событие: {RawDataHex}", GetCurrentMethod(), commandId, result.RawDataHex);
                return eventMessage;
            }

            if (result.IsAnswerReceived)
            {
                // The error reply is parsed so that "no events" (logged at Debug) can be told
                // apart from a general error (logged at Warning). Any other parsed code only gets
                // the raw dump below.
                if (E_CNEventMessageError.TryParse(result.Error, out var error))
                {
                    if (error.ErrorCode == E_CNEventErrorCodes.EventsMissing)
                        _logger.Debug("Команда {Method}-{Id}: События отсутствуют", GetCurrentMethod(), commandId);
                    else if (error.ErrorCode == E_CNEventErrorCodes.GeneralError)
                        _logger.Warning("Команда {Method}-{Id}: Общая ошибка", GetCurrentMethod(), commandId);
                    _logger.Debug($"Чистый ответ: {result.RawDataHex}");
                }
                else
                    _logger.Debug("Команда {Method}-{Id}: Не удалось получить последнее событие", GetCurrentMethod(), commandId);
            }
            else
            {
                _logger.Debug("Команда {Method}-{Id}: Нет ответа", GetCurrentMethod(), commandId);
            }

            // Null stands for every non-success outcome, and GetAllEvents relies on it to end its
            // loop.
            return null;
        }

        /// <inheritdoc />
        public async Task<bool> ConfirmLastEvent(E_CNConnectionsSettings connectionsSettings)
        {
            var commandId = NextCommandId;
            _logger.Debug("Отправка команды {Method}-{Id}", GetCurrentMethod(), commandId);
            // This acknowledges the event last returned by GetLastEvent; GetAllEvents calls it
            // after every read.
            var result = await _queriesScheduler.EnqueueOperationAsync(connectionsSettings, E_CNOperation.ConfirmLastEvent, commandId);
            _logger.Debug("Получен результат команды {Method}-{Id}: {RawDataHex}", GetCurrentMethod(), commandId, result.RawDataHex);
            if (result.IsSuccess)
            {
                _logger.Debug("Команда {Method}-{Id}: Получение события подтверждено", GetCurrentMethod(), commandId);
                return true;
            }

            if (result.IsAnswerReceived)
            {
                _logger.Debug("Команда {Method}-{Id}: Не удалось подтвердить получение события", GetCurrentMethod(), commandId);
                return false;
            }

            _logger.Debug("Команда {Method}-{Id}: Нет ответа", GetCurrentMethod(), commandId);
            return false;
        }

        /// <inheritdoc />
        public async Task<bool> ClearEventLog(E_CNConnectionsSettings connectionsSettings)
        {
            var commandId = NextCommandId;
            _logger.Debug("Отправка команды {Method}-{Id}", GetCurrentMethod(), commandId);
            // Clearing is done by sending InitializeEventLog with no Data.
            var result = await _queriesScheduler.EnqueueOperationAsync(connectionsSettings, E_CNOperation.InitializeEventLog, commandId);
            _logger.Debug("Получен результат команды {Method}-{Id}: {RawDataHex}", GetCurrentMethod(), commandId, result.RawDataHex);

            if (result.IsSuccess)
            {
                _logger.Debug("Команда {Method}-{Id}: Журнал событий очищен", GetCurrentMethod(), commandId);
                return true;
            }

            if (result.IsAnswerReceived)
            {
                _logger.Debug("Команда {Method}-{Id}: Не удалось очитстить жрунал событий", GetCurrentMethod(), commandId);
                return false;
            }

            _logger.Debug("Команда {Method}-{Id}: Нет ответа", GetCurrentMethod(), commandId);
            return false;
        }


        /// <inheritdoc />
        public async Task<E_CNResponse> WriteCard(E_CNConnectionsSettings connectionsSettings, string card)
        {
            var commandId = NextCommandId;
            // The card number is parsed as a base-10 Int64. A string that is not a number throws
            // FormatException, and a value outside the long range throws OverflowException, both
            // before anything is sent.
            var cardByteLittle = BitConverter.GetBytes(Convert.ToInt64(card, 10));
            // On a little-endian host, BitConverter gives the low byte first. Reversing the first
            // four bytes and taking them puts the low 32 bits in order from the most significant
            // byte. For example, "305419896" (0x12345678) becomes 12 34 56 78. Bits above the low
            // 32 are dropped, so "4294967296" becomes 00 00 00 00.
            Array.Reverse(cardByteLittle, 0, 4);
            var operation = E_CNOperation.UsersDatabase.WriteRfidUser;
            operation.Data = cardByteLittle.Take(4).ToArray();
            _logger.Debug("Отправка команды {Method}-{Id}, Card: {Card}", GetCurrentMethod(), commandId, card);
            var result = await _queriesScheduler.EnqueueOperationAsync(connectionsSettings, operation, commandId);
            _logger.Debug("Получен результат команды {Method}-{Id}: {RawDataHex}", GetCurrentMethod(), commandId, result.RawDataHex);
            if (result.IsSuccess)
                _logger.Debug("Команда {Method}-{Id}: Карта {Card} записана", GetCurrentMethod(), commandId, card);
            else if (result.IsAnswerReceived)
                _logger.Debug("Команда {Method}-{Id}: Не удалось записать карту {Card}", GetCurrentMethod(), commandId, card);
            else
                _logger.Debug("Команда {Method}-{Id}: Нет ответа", GetCurrentMethod(), commandId);
            // The scheduler result is returned as it is, so the caller reads IsSuccess and
            // IsAnswerReceived directly.
            return result;
        }

        /// <inheritdoc />
        public async Task<string> GetSerialNumber(E_CNConnectionsSettings connectionsSettings)
        {
            var commandId = NextCommandId;
            _logger.Debug("Отправка команды {Method}-{Id}", GetCurrentMethod(), commandId);
            // The serial number request carries no Data.
            var result = await _queriesScheduler.EnqueueOperationAsync(connectionsSettings, E_CNOperation.GetSerialNumber, commandId);
            _logger.Debug("Получен результат команды {Method}-{Id}: {RawDataHex}", GetCurrentMethod(), commandId, result.RawDataHex);

            if (result.IsSuccess)
            {
                // The serial number is taken by parsing RawData again with E_CNResponseParser
                // rather than from ResponseMessage, and its payload hex is returned as the string.
                var resp = E_CNResponseParser.Create(result.RawData);
                _logger.Debug("Команда {Method}-{Id}: Серийный номер: {PayloadHex}", GetCurrentMethod(), commandId, resp.PayloadHex);
                return resp.PayloadHex;
            }

            if (result.IsAnswerReceived)
            {
                _logger.Debug("Команда {Method}-{Id}: Не удалось получить серийный номер", GetCurrentMethod(), commandId);
                // An empty string stands for both an unsuccessful reply and no reply.
                return string.Empty;
            }

            _logger.Debug("Команда {Method}-{Id}: Нет ответа", GetCurrentMethod(), commandId);
            return string.Empty;
        }


        /// <inheritdoc />
        public async Task<E_CNResponse<bool>> SearchCard(E_CNConnectionsSettings connectionsSettings, string card)
        {
            var commandId = NextCommandId;
            _logger.Debug("Отправка команды {Method}-{Id}, Card: {Card}", GetCurrentMethod(), commandId, card);
            // Same four-byte encoding as WriteCard: parsed as base 10, low 32 bits, most
            // significant byte first.
            var cardByteLittle = BitConverter.GetBytes(Convert.ToInt64(card, 10));
            // Необходимо для 300x, 200x
            Array.Reverse(cardByteLittle, 0, 4);
            var operation = E_CNOperation.UsersDatabase.SearchRfidUser;
            operation.Data = cardByteLittle.Take(4).ToArray();
            // A successful reply means the card was found.
            var result = await _queriesScheduler.EnqueueOperationAsync(connectionsSettings, operation, commandId);
            _logger.Debug("Получен результат команды {Method}-{Id}: {RawDataHex}", GetCurrentMethod(), commandId, result.RawDataHex);

            if (result.IsSuccess)
            {
                _logger.Debug("Команда {Method}-{Id}: Карта {Card} найдена", GetCurrentMethod(), commandId, card);
                return new E_CNResponse<bool>(result)
                {
                    Content = true,
                };
            }

            // Any answered but unsuccessful reply is reported as "not found". No answer also gives
            // Content false, so Content by itself does not separate these cases from a real miss.
            if (result.IsAnswerReceived)
            {
                _logger.Debug("Команда {Method}-{Id}: Карта не найдена", GetCurrentMethod(), commandId);
                return new E_CNResponse<bool>(result)
                {
                    Content = false,
                };
            }

            _logger.Debug("Команда {Method}-{Id}: Нет ответа", GetCurrentMethod(), commandId);
            return new E_CNResponse<bool>(result)
            {
                Content = false,
            };
        }

        /// <inheritdoc />
        public async Task<E_CNResponse> DeleteCard(E_CNConnectionsSettings connectionsSettings, string card)
        {
            var commandId = NextCommandId;
            _logger.Debug("Отправка команды {Method}-{Id}, Card: {Card}", GetCurrentMethod(), commandId, card);
            // Same four-byte card encoding as WriteCard and SearchCard, so one card number gives
            // identical bytes for write, search and delete.
            var cardByteLittle = BitConverter.GetBytes(Convert.ToInt64(card, 10));
            Array.Reverse(cardByteLittle, 0, 4);
            var operation = E_CNOperation.UsersDatabase.DeleteRfidUser;
            operation.Data = cardByteLittle.Take(4).ToArray();
            var result = await _queriesScheduler.EnqueueOperationAsync(connectionsSettings, operation, commandId);
            _logger.Debug("Получен результат команды {Method}-{Id}: {RawDataHex}", GetCurrentMethod(), commandId, result.RawDataHex);

            if (result.IsSuccess)
                _logger.Debug("Команда {Method}-{Id}: Карта {Card} удалена", GetCurrentMethod(), commandId, card);
            else if (result.IsAnswerReceived)
                _logger.Debug("Команда {Method}-{Id}: Не удалось удалить карту {Card}", GetCurrentMethod(), commandId, card);
            else
                _logger.Debug("Команда {Method}-{Id}: Нет ответа", GetCurrentMethod(), commandId);

            // The raw result is returned, as in WriteCard, leaving the caller to interpret the
            // flags.
            return result;
        }


        /// <inheritdoc />
        public async Task<bool> SetTime(E_CNConnectionsSettings connectionsSettings, DateTime time)
        {
            var commandId = NextCommandId;
            _logger.Debug("Отправка команды {Method}-{Id}", GetCurrentMethod(), commandId);
            // The DateTime is turned into a Unix timestamp, and its low 32 bits are sent below.
            var timeInt = TimeHelper.DateTimeToUnixTimeStamp(time);
            // Значения устанавливаются начиная с MSB
            var timeByteLittle = BitConverter.GetBytes(timeInt);
            // The first four bytes are reversed and taken, so the timestamp goes out most
            // significant byte first. On a little-endian host, 0x01020304 is sent as 01 02 03 04.
            Array.Reverse(timeByteLittle, 0, 4);
            var operation = E_CNOperation.SetTime;
            operation.Data = timeByteLittle.Take(4).ToArray();
            var result = await _queriesScheduler.EnqueueOperationAsync(connectionsSettings, operation, commandId);
            _logger.Debug("Получен результат команды {Method}-{Id}: {RawDataHex}", GetCurrentMethod(), commandId, result.RawDataHex);

            if (result.IsSuccess)
            {
                _logger.Debug("Команда {Method}-{Id}: Время успешно установлено", GetCurrentMethod(), commandId);
                return true;
            }

            if (result.IsAnswerReceived)
            {
                _logger.Debug("Команда {Method}-{Id}: Не удалось установить время", GetCurrentMethod(), commandId);
                return false;
            }

            _logger.Debug("Команда {Method}-{Id}: Нет ответа", GetCurrentMethod(), commandId);
            return false;
        }


        /// <inheritdoc />
        public async Task<E_CNResponse<bool>> ClearUsers(E_CNConnectionsSettings connectionsSettings)
        {
            var commandId = NextCommandId;
            _logger.Debug("Отправка команды {Method}-{Id}", GetCurrentMethod(), commandId);
            // ClearUsers sends no Data.
            var operation = E_CNOperation.UsersDatabase.ClearUsers;
            var result = await _queriesScheduler.EnqueueOperationAsync(connectionsSettings, operation, commandId);
            _logger.Debug("Получен результат команды {Method}-{Id}: {RawDataHex}", GetCurrentMethod(), commandId, result.RawDataHex);

            if (result.IsSuccess)
            {
                _logger.Debug("Команда {Method}-{Id}: Пользователи успешно удалены", GetCurrentMethod(), commandId);
                // Success sets Content true; the two failure paths below both set it to false.
                return new E_CNResponse<bool>(result)
                {
                    Content = true,
                };
            }

            if (result.IsAnswerReceived)
            {
                _logger.Debug("Команда {Method}-{Id}: Не удалось удалить пользователей", GetCurrentMethod(), commandId);
                return new E_CNResponse<bool>(result)
                {
                    Content = false,
                };
            }

            _logger.Debug("Команда {Method}-{Id}: Нет ответа", GetCurrentMethod(), commandId);
            return new E_CNResponse<bool>(result)
            {
                Content = false,
            };
        }

        /// <inheritdoc />
        public async Task<E_CNResponse<bool>> SetWorkingTimeScheduleTable(
            E_CNConnectionsSettings connectionsSettings,
            SetWorkingTimeScheduleTableRequest request)
        {
            var commandId = NextCommandId;
            _logger.Debug("Отправка команды {Method}-{Id}", GetCurrentMethod(), commandId);
            // The payload is the table number byte followed by the user identifier bytes. For
            // example, table 3 and identifier AA BB CC DD give 03 AA BB CC DD.
            var payload = new List<byte> { request.TableNumber };
            payload.AddRange(request.UserIdentifier.IdentifierBytes);
            var operation = E_CNOperation.UsersDatabase.SetWorkingTimeScheduleTable;
            operation.Data = payload.ToArray();
            // Unlike most commands, the raw reply is not logged here.
            var result = await _queriesScheduler.EnqueueOperationAsync(connectionsSettings, operation, commandId);

            if (result.IsSuccess)
            {
                _logger.Debug("Команда {Method}-{Id}: Таблица успешно установлена", GetCurrentMethod(), commandId);
                return new E_CNResponse<bool>(result)
                {
                    Content = true,
                };
            }

            if (result.IsAnswerReceived)
            {
                _logger.Debug("Команда {Method}-{Id}: Ошибка при установки таблицы", GetCurrentMethod(), commandId);
                return new E_CNResponse<bool>(result)
                {
                    Content = false,
                };
            }

            _logger.Debug("Команда {Method}-{Id}: Нет ответа", GetCurrentMethod(), commandId);
            return new E_CNResponse<bool>(result)
            {
                Content = false,
            };
        }

        /// <inheritdoc />
        public async Task<E_CNResponse<byte>> GetWorkingTimeScheduleTable(
            E_CNConnectionsSettings connectionsSettings,
            GetWorkingTimeScheduleTableRequest request)
        {
            var commandId = NextCommandId;
            _logger.Debug("Отправка команды {Method}-{Id}", GetCurrentMethod(), commandId);
            var operation = E_CNOperation.UsersDatabase.GetWorkingTimeScheduleTable;
            // Only the identifier bytes are sent here, without a table number, because the table
            // number is what is being asked for.
            operation.Data = request.UserIdentifier.IdentifierBytes;
            var result = await _queriesScheduler.EnqueueOperationAsync(connectionsSettings, operation, commandId);

            if (result.IsSuccess)
            {
                _logger.Debug("Команда {Method}-{Id}: Получен номер таблицы: {TableNumber}",
                    GetCurrentMethod(),
                    commandId,
                    result.ResponseMessage.Payload.GetDec(0));

                // The table number is the value GetDec reads at payload index 0. On failure,
                // Content stays 0, so the response flags, not Content, show whether a table was
                // read.
                return new E_CNResponse<byte>(result)
                {
                    Content = result.ResponseMessage.Payload.GetDec(0),
                };
            }

            if (result.IsAnswerReceived)
            {
                _logger.Debug("Команда {Method}-{Id}: Ошибка при установки таблицы", GetCurrentMethod(), commandId);
                return new E_CNResponse<byte>(result);
            }

            _logger.Debug("Команда {Method}-{Id}: Нет ответа", GetCurrentMethod(), commandId);
            return new E_CNResponse<byte>(result);
        }

        /// <inheritdoc />
        public async Task<E_CNResponse> SetIntervalTime(E_CNConnectionsSettings connectionsSettings,
            SetIntervalTimeRequest request)
        {
            var commandId = NextCommandId;
            _logger.Debug("Отправка команды {Method}-{Id}", GetCurrentMethod(), commandId);
            var operation = E_CNOperation.WorkingTimeSchedulesSubsystem.SetIntervalTime;
            // The request serializes itself through ToArray, and this class does not inspect those
            // bytes.
            operation.Data = request.ToArray();
            var result = await _queriesScheduler.EnqueueOperationAsync(connectionsSettings, operation, commandId);
            _logger.Debug("Получен результат команды {Method}-{Id}: {RawDataHex}", GetCurrentMethod(), commandId, result.RawDataHex);

            if (result.IsSuccess)
            {
                _logger.Debug("Команда {Method}-{Id}", GetCurrentMethod(), commandId);
                // All three paths return the same scheduler result and differ only in their log
                // line.
                return result;
            }

            if (result.IsAnswerReceived)
            {
                _logger.Debug("Команда {Method}-{Id}: Не удалось удалить пользователей", GetCurrentMethod(), commandId);
                return result;
            }

            _logger.Debug("Команда {Method}-{Id}: Нет ответа", GetCurrentMethod(), commandId);
            return result;
        }


        /// <inheritdoc />
        public async Task<E_CNResponse> SetIntervalState(E_CNConnectionsSettings connectionsSettings,
            SetIntervalStateRequest request)
        {
            var commandId = NextCommandId;
            _logger.Debug("Отправка команды {Method}-{Id}", GetCurrentMethod(), commandId);
            var operation = E_CNOperation.WorkingTimeSchedulesSubsystem.SetIntervalState;
            operation.Data = request.ToArray();
            // Same pattern as SetIntervalTime: Data comes from request.ToArray, the result is
            // returned unchanged, and the raw reply is not logged.
            var result = await _queriesScheduler.EnqueueOperationAsync(connectionsSettings, operation, commandId);

            if (result.IsSuccess)
            {
                _logger.Debug("Команда {Method}-{Id}", GetCurrentMethod(), commandId);
                return result;
            }

            if (result.IsAnswerReceived)
            {
                _logger.Debug("Команда {Method}-{Id}: Не удалось удалить пользователей", GetCurrentMethod(), commandId);
                return result;
            }

            _logger.Debug("Команда {Method}-{Id}: Нет ответа", GetCurrentMethod(), commandId);
            return result;
        }


        /// <inheritdoc />
        public async Task<E_CNResponse<GetIntervalTimeResponse>> GetIntervalTime(E_CNConnectionsSettings connectionsSettings,
            GetIntervalTimeRequest request)
        {
            var commandId = NextCommandId;
            _logger.Debug("Отправка команды {Method}-{Id}", GetCurrentMethod(), commandId);
            var operation = E_CNOperation.WorkingTimeSchedulesSubsystem.GetIntervalTime;
            // The request bytes select the interval to read; their layout comes from the request's
            // own ToArray.
            operation.Data = request.ToArray();
            var result = await _queriesScheduler.EnqueueOperationAsync(connectionsSettings, operation, commandId);
            _logger.Debug("Получен результат команды {Method}-{Id}: {RawDataHex}", GetCurrentMethod(), commandId, result.RawDataHex);

            if (result.IsSuccess)
            {
                // Hours and Minutes are the values GetDec reads at payload indexes 0 and 1.
                var intervalTime = new GetIntervalTimeResponse()
                {
                    Hours = result.ResponseMessage.Payload.GetDec(0),
                    Minutes = result.ResponseMessage.Payload.GetDec(1),
                };

                _logger.Debug("Команда {Method}-{Id}: {Hours}:{Minutes}", GetCurrentMethod(), commandId, intervalTime.Hours, intervalTime.Minutes);

                return new E_CNResponse<GetIntervalTimeResponse>(result)
                {
                    Content = intervalTime,
                };
            }

            if (result.IsAnswerReceived)
            {
                _logger.Debug("Команда {Method}-{Id}: Не удалось удалить пользователей", GetCurrentMethod(), commandId);
                // On either failure path, Content keeps its default, and only the wrapped result
                // flags show what happened.
                return new E_CNResponse<GetIntervalTimeResponse>(result);
            }

            _logger.Debug("Команда {Method}-{Id}: Нет ответа", GetCurrentMethod(), commandId);
            return new E_CNResponse<GetIntervalTimeResponse>(result);
        }
    }
}
