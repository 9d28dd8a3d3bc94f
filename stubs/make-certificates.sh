#!/usr/bin/env bash
# Stand-in for the user's own certificate files and store: makes self-signed RSA certificates with their
# keys under exactly the file names the pages of src/encryption use (relative names under Mono, so they are
# made in the current directory, the web server's working directory), puts the first one with its key into
# the current user's My store, and writes its public part as the recipient's certificate.
set -euo pipefail
pass=PFX_PASSWORD_PLACEHOLDER
[ -f 'E:\\Domain\\Zenleno\\JANEDOE-ENCRY.pfx' ] && exit 0
make() { # make NAME SUBJECT PFX...
  openssl req -x509 -newkey rsa:2048 -nodes -keyout "$1.key" -out "$1.crt" -days 3650 -subj "$2" 2>/dev/null
  openssl pkcs12 -export -legacy -in "$1.crt" -inkey "$1.key" -out "$1.pfx" -passout pass:$pass
  local name=$1; shift 2
  for pfx in "$@"; do cp "$name.pfx" "$pfx"; done
}
make janedoe "/CN=Jane Doe/O=Zenleno" 'E:\\Domain\\Zenleno\\JANEDOE-ENCRY.pfx'
make johndoe "/CN=John Doe" 'D:\\desktopbkp\\JOHN DOE -encry.pfx' 'D:\\devuserdesk\\JOHN DOE -encry.pfx'
openssl x509 -in janedoe.crt -outform DER -out 'C:\Users\devuser\Desktop\richardroe.cer'
certmgr -add -c -p $pass My janedoe.pfx >/dev/null
certmgr -importKey -c -p $pass My janedoe.pfx >/dev/null
