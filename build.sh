#!/bin/bash
# Installs what is missing (run as root on a fresh Debian 12 machine), builds GardaLin, the
# stand-ins in stubs/, the tests and the example, and runs the tests in a 32-bit Mono process.
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD

# The code assumes 4-byte pointers: an i386 process on x86_64, an armhf one on aarch64.
case "$(dpkg --print-architecture)" in
    amd64) arch=i386; cc=(gcc -m32); ccpkg=gcc-multilib ;;
    arm64) arch=armhf; cc=(arm-linux-gnueabihf-gcc); ccpkg=gcc-arm-linux-gnueabihf ;;
    *) echo "unsupported architecture" >&2; exit 1 ;;
esac

packages=(mono-devel libmono-system-xml-linq4.0-cil libmono-system-runtime4.0-cil "$ccpkg"
    "libc6:$arch" "zlib1g:$arch" "libgssapi-krb5-2:$arch" "libvlc5:$arch" "vlc-plugin-base:$arch")
if ! dpkg -s "${packages[@]}" >/dev/null 2>&1; then
    dpkg --add-architecture "$arch"
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends "${packages[@]}"
fi

# apt refuses mono-runtime:$arch beside the native mono-devel, so the runtime is unpacked here.
mono="$root/.tools/mono-$arch"
if [ ! -x "$mono/usr/bin/mono-sgen" ]; then
    rm -rf "$mono" && mkdir -p "$mono/debs"
    (cd "$mono/debs" && { apt-get download "mono-runtime-sgen:$arch" "mono-runtime-common:$arch" ||
        { apt-get update && apt-get download "mono-runtime-sgen:$arch" "mono-runtime-common:$arch"; }; })
    for deb in "$mono"/debs/*.deb; do dpkg-deb -x "$deb" "$mono"; done
    sed "s|\$mono_libdir|$mono/usr/lib|g" "$mono/etc/mono/config" > "$mono/config"
fi

mkdir -p stubs/build
for stub in kernel32 oleaut32 msvcp100 msvcrt; do
    "${cc[@]}" -shared -fPIC -O2 -Wall -o "stubs/build/lib$stub.so" "stubs/$stub.c"
done

dotnet build tests/GardaLin.Tests/GardaLin.Tests.csproj -c Release -nologo -v q
if [ -d examples ]; then
    dotnet build examples/GardaLinExample/GardaLinExample.csproj -c Release -nologo -v q
fi

runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48"
cd tests/GardaLin.Tests/bin/Release/net48
status=0
LD_LIBRARY_PATH="$mono/usr/lib" "$mono/usr/bin/mono-sgen" --config "$mono/config" \
    "$runner/xunit.console.x86.exe" GardaLin.Tests.dll -noshadow -parallel none -xml results.xml || status=$?
sed -n 's/.*<assembly [^>]* passed="\([0-9]*\)" failed="\([0-9]*\)".*/\1 passed, \2 failed/p' results.xml
exit $status
