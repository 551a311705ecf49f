namespace TaltaZa.DeviceInformations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// 설치된 USB 장치 목록을 VID/PID와 인스턴스 ID로 빠르게 조회할 수 있도록 준비된 색인입니다.
    /// </summary>
    /// <remarks>
    /// <para>
    /// 색인은 생성 시점의 장치 목록을 받아 만들어지며, 조회 형태는 첫 조회 시 늦게 만듭니다.
    /// </para>
    /// <para>
    /// <see cref="CloneAndAdd"/>는 기존 목록에 새 항목을 더한 새 색인을 만듭니다.
    /// </para>
    /// </remarks>
    public class DeviceIndex
    {
        /// <summary>
        /// 전체 색인 대상 목록입니다.
        /// </summary>
        private readonly List<DeviceInformation> _devices;

        /// <summary>
        /// VID/PID 기반 조회 색인입니다.
        /// </summary>
        private Dictionary<(int VID, int PID), List<DeviceInformation>> _byVidPid;

        /// <summary>
        /// 인스턴스 ID 기반 조회 색인입니다.
        /// </summary>
        private Dictionary<string, DeviceInformation> _byInstanceId;

        /// <summary>
        /// 인터페이스 경로 기반 조회 색인입니다.
        /// </summary>
        private Dictionary<string, DeviceInformation> _byInterfacePath;

        /// <summary>
        /// 조회 형태가 준비되었는지 나타냅니다.
        /// </summary>
        private bool _isBuilt = false;

        /// <summary>
        /// <see cref="DeviceIndex"/>의 새 인스턴스를 주어진 장치 목록으로 초기화합니다.
        /// </summary>
        /// <param name="devices">
        /// 색인을 구축할 장치 시퀀스입니다. 값이 <see langword="null"/>일 수 없으며, 빈 시퀀스도 색인을 만들 수 있습니다. <see cref="List{DeviceInformation}"/>가 아니면
        /// 생성자에서 한 번 목록으로 복사합니다.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="devices"/>가 <see langword="null"/>인 경우 발생합니다.
        /// </exception>
        public DeviceIndex(IEnumerable<DeviceInformation> devices)
        {
            if (devices == null)
            {
                throw new ArgumentNullException(nameof(devices));
            }

            // 목록이면 그대로 사용하고, 아니면 목록으로 복사합니다.
            _devices = devices as List<DeviceInformation> ?? devices.ToList();
        }

        /// <summary>
        /// 색인이 보유한 장치 목록을 제공합니다.
        /// </summary>
        /// <remarks>
        /// 읽기 전용 뷰를 반환하므로 호출자가 목록을 변경할 수 없습니다.
        /// </remarks>
        public IReadOnlyCollection<DeviceInformation> Devices => _devices.AsReadOnly();

        /// <summary>
        /// 조회 형태(VID/PID별, 인스턴스 ID별, 인터페이스 경로별)를 한 번 구축합니다.
        /// </summary>
        /// <remarks>
        /// 첫 조회 때 한 번만 구축하고 이후 조회에 재사용합니다.
        /// </remarks>
        private void EnsureBuilt()
        {
            if (_isBuilt)
            {
                return;
            }

            // 여러 스레드에서 조회할 수 있으므로 구축은 한 번만 실행합니다.
            lock (this)
            {
                // A second thread may have finished building while this one waited for the lock,
                // so the flag is checked again to avoid building the tables twice.
                if (_isBuilt)
                {
                    return;
                }

                // VID/PID가 비어 있지 않은 장치만 색인의 대상입니다.
                _byVidPid = _devices
                    .Where(device => device.iVID != 0 && device.iPID != 0)
                    .GroupBy(device => (VID: device.iVID, PID: device.iPID))
                    .ToDictionary(g => g.Key, g => g.ToList());

                // 인스턴스 ID가 비어 있는 장치는 색인 대상이 아닙니다.
                _byInstanceId = _devices
                    .Where(device => !string.IsNullOrEmpty(device.InstanceId))
                    .GroupBy(device => device.InstanceId, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

                // 인터페이스 경로는 먼저 등장한 장치를 유지합니다.
                _byInterfacePath = new Dictionary<string, DeviceInformation>(StringComparer.OrdinalIgnoreCase);
                // Like instance IDs, duplicate paths are tolerated here rather than passed to
                // ToDictionary, which would throw ArgumentException on a duplicate key. The
                // first device in list order is kept for each key.
                foreach (DeviceInformation device in _devices)
                {
                    var paths = device.InterfacePaths;
                    if (paths == null)
                    {
                        continue;
                    }

                    foreach (string path in paths)
                    {
                        // Paths are compared ignoring case, so "ABC" and "abc" are one key. The
                        // ContainsKey check keeps the first device in list order instead of
                        // letting later ones overwrite it.
                        if (!string.IsNullOrEmpty(path) && !_byInterfacePath.ContainsKey(path))
                        {
                            _byInterfacePath[path] = device;
                        }
                    }
                }

                // The flag is set only after all three tables are assigned, so the early return
                // above never skips a table that is still null.
                _isBuilt = true;
            }
        }

        /// <summary>
        /// VID/PID와 일치하는 모든 장치를 목록 순서대로 반환합니다. 일치하는 장치가 없으면 빈 콜렉션입니다.
        /// </summary>
        /// <param name="vid">검색할 USB 벤더 ID입니다.</param>
        /// <param name="pid">검색할 USB 제품 ID입니다.</param>
        /// <returns>VID/PID와 일치하는 장치 시퀀스입니다. 일치하는 항목이 없으면 빈 콜렉션입니다.</returns>
        public IReadOnlyList<DeviceInformation> FindByVidPid(int vid, int pid)
        {
            EnsureBuilt();
            // The stored group list itself is returned, so repeated calls with the same VID/PID
            // give the same object, in original device order.
            return _byVidPid.TryGetValue((vid, pid), out List<DeviceInformation> list) ? list : Array.Empty<DeviceInformation>();
        }

        /// <summary>
        /// 인스턴스 ID를 우선하고, 인스턴스 ID에 미등록일 때 인터페이스 경로를 기준으로 일치하는 장치를 찾습니다.
        /// </summary>
        /// <param name="hardwareId">검색할 인스턴스 ID 또는 인터페이스 경로입니다.</param>
        /// <returns>일치하는 장치, 일치하는 항목이 없으면 <see langword="null"/>을 반환합니다.</returns>
        public DeviceInformation FindByInstanceIdOrInterfacePath(string hardwareId)
        {
            EnsureBuilt();
            // A null hardwareId makes TryGetValue throw ArgumentNullException. Instance IDs win
            // over interface paths when the same string is in both tables.
            if (_byInstanceId.TryGetValue(hardwareId, out DeviceInformation device))
            {
                return device;
            }

            if (_byInterfacePath.TryGetValue(hardwareId, out device))
            {
                return device;
            }

            return null;
        }

        /// <summary>
        /// 현재 색인 목록에 새 장치를 추가한 사본을 반환합니다. 색인 목록은 변경하지 않습니다.
        /// </summary>
        /// <param name="device">추가할 장치 정보입니다.</param>
        /// <returns>현재 목록 + 새 장치 항목으로 만들어진 새 색인입니다.</returns>
        public DeviceIndex CloneAndAdd(DeviceInformation device)
        {
            // The list is copied because the constructor keeps a passed List as is. Sharing it
            // would let this index's list change. The new index builds its own tables on its first
            // lookup.
            List<DeviceInformation> list = _devices.ToList();
            list.Add(device);
            return new DeviceIndex(list);
        }
    }
}
